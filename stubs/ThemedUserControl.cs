// Stand-in for the host's themed WPF control (in the WPF project only).
using System.Windows.Controls;

namespace SDM.UI.Foundation;

public class ThemedUserControl : UserControl;
