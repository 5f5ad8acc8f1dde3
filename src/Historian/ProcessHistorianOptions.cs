using System.ComponentModel.DataAnnotations;
using BRAVANIA.Core.Cfg;

namespace Plugin.Platform.Process.Historian;

/// <summary>
/// 공정 데이터 히스토리안 옵션입니다.
/// </summary>
[CfgPath("Process:Historian")]
public sealed class ProcessHistorianOptions
{
    /// <summary>기본 보관 일수입니다.</summary>
    public const int DefaultRetentionDays = 90;

    /// <summary>히스토리안 수집 사용 여부입니다.</summary>
    [Display(Name = "Process.Settings.HistorianEnabled", GroupName = "Process.Group.Historian", Order = 10)]
    public bool Enabled { get; set; } = true;

    /// <summary>공정 변수를 샘플링할 주기(밀리초)입니다.</summary>
    [Display(Name = "Process.Settings.HistorianSamplingIntervalMs", GroupName = "Process.Group.Historian", Order = 20)]
    [Range(100, 60000)]
    public int SamplingIntervalMs { get; set; } = 1000;

    /// <summary>보관 일수입니다.</summary>
    [Display(Name = "Process.Settings.HistorianRetentionDays", GroupName = "Process.Group.Historian", Order = 30)]
    [Range(0, 3650)]
    public int RetentionDays { get; set; } = DefaultRetentionDays;

    /// <summary>DB 파일 최대 크기(MB)입니다.</summary>
    [Display(Name = "Process.Settings.HistorianMaxDbSizeMb", GroupName = "Process.Group.Historian", Order = 40)]
    [Range(0, 10240)]
    public int MaxDatabaseSizeMb { get; set; } = 512;
}
