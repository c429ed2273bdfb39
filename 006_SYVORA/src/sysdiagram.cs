/*
 * Holds one stored diagram: its name, two integer ids, an optional version and its content as raw
 * bytes.
 */
namespace SYVORA
{
    using System;
    
public partial class sysdiagram
{

    public string name { get; set; }

    public int principal_id { get; set; }

    public int diagram_id { get; set; }

    public Nullable<int> version { get; set; }

    public byte[] definition { get; set; }

}
}
