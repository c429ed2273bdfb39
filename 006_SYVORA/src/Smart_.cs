/*
 * Plain data classes with no behaviour of their own, each holding one row of project or work
 * statistics that other code fills and reads. Most columns are nullable, so a missing value is
 * kept as null instead of being forced to zero or a default. The plain and "New" variants of each
 * class carry overlapping but different sets of columns, so a row of one shape can't be assigned
 * to the other without a field-by-field mapping.
 */
namespace SYVORA
{
    using System;
    
/// <summary>
/// One project row. ProjectID, Title, finished and start_date are the only non-nullable columns, so
/// when unset they read as 0, null, false and DateTime.MinValue rather than null.
/// </summary>
public class Smart_ProjectsStat
{

    /// <summary>
    /// A long? unlike the int ids, so it can hold a value above int.MaxValue or be null.
    /// </summary>
    public Nullable<long> rowNr { get; set; }

    public int ProjectID { get; set; }

    public string Title { get; set; }

    public bool finished { get; set; }

    public Nullable<System.DateTime> finish_date { get; set; }

    public System.DateTime start_date { get; set; }

    public Nullable<int> PriemoneID { get; set; }

    /// <summary>
    /// apimtysNuo and apimtysIki are separate nullable ints, so either end can be missing while the
    /// other is set; check HasValue on each before using it.
    /// </summary>
    public Nullable<int> apimtysNuo { get; set; }

    public Nullable<int> apimtysIki { get; set; }

    public Nullable<int> apimtysTipasID { get; set; }

    public string PriemoneTitle { get; set; }

    public Nullable<int> ActualImpPages { get; set; }

    public Nullable<bool> IsDeleted { get; set; }

}

/// <summary>
/// Unlike Smart_ProjectsStat it has no dates or finished flag and adds part_title and
/// PremonePartsID; any mapping by name must use the spelling PremoneTitle as written.
/// </summary>
public class Smart_ProjectsStatNew
{

    public int ProjectID { get; set; }

    public string Title { get; set; }

    public Nullable<int> PriemoneID { get; set; }

    public string PremoneTitle { get; set; }

    public string part_title { get; set; }

    public Nullable<bool> IsDeleted { get; set; }

    public Nullable<int> PremonePartsID { get; set; }

    public Nullable<int> ApimtysTipasID { get; set; }

    public Nullable<int> apimtysNuo { get; set; }

    public Nullable<int> apimtysIki { get; set; }

}

/// <summary>
/// One work row with a text column pavadinimas; finished here is bool? rather than bool, so it can
/// be null.
/// </summary>
public class Smart_WorksStat
{

    public int ID { get; set; }

    public string part_title { get; set; }

    public Nullable<int> author_id { get; set; }

    public string Full_name { get; set; }

    public Nullable<int> apimtysTipasID { get; set; }

    public string pavadinimas { get; set; }

    public Nullable<int> apimtysNuo { get; set; }

    public Nullable<int> apimtysIki { get; set; }

    public Nullable<bool> finished { get; set; }

    public Nullable<int> redaction_Nr { get; set; }

    /// <summary>
    /// The counts are int?, so null is kept apart from zero; adding them with + gives null if any
    /// one is null, e.g. 5 + null is null, so use ?? 0 when a total is wanted.
    /// </summary>
    public Nullable<int> words_count { get; set; }

    public Nullable<int> Letters_Count { get; set; }

    public Nullable<int> par_count { get; set; }

    public Nullable<int> pages_count { get; set; }

    public Nullable<int> tables_count { get; set; }

    public Nullable<int> images_count { get; set; }

    public Nullable<int> video_count { get; set; }

    public Nullable<int> audio_count { get; set; }

    public Nullable<System.DateTime> start_date { get; set; }

    public Nullable<System.DateTime> finish_date { get; set; }

    public string Title { get; set; }

}

/// <summary>
/// Adds a non-nullable ProjectId and PriemTitle and drops pavadinimas compared with
/// Smart_WorksStat.
/// </summary>
public class Smart_WorksStatNew
{

    public int ID { get; set; }

    public int ProjectId { get; set; }

    public string part_title { get; set; }

    public Nullable<int> author_id { get; set; }

    public string Full_name { get; set; }

    public Nullable<int> apimtysTipasID { get; set; }

    public Nullable<int> apimtysNuo { get; set; }

    public Nullable<int> apimtysIki { get; set; }

    public Nullable<bool> finished { get; set; }

    public Nullable<int> redaction_Nr { get; set; }

    public Nullable<int> words_count { get; set; }

    public Nullable<int> Letters_Count { get; set; }

    public Nullable<int> par_count { get; set; }

    public Nullable<int> pages_count { get; set; }

    public Nullable<int> tables_count { get; set; }

    public Nullable<int> images_count { get; set; }

    public Nullable<int> video_count { get; set; }

    public Nullable<int> audio_count { get; set; }

    public Nullable<System.DateTime> start_date { get; set; }

    public Nullable<System.DateTime> finish_date { get; set; }

    public string Title { get; set; }

    public string PriemTitle { get; set; }

}
}
