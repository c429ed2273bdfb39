/*
 * Progress callback that VcSqlFsHelper raises with a value clamped to 0..100.
 */
namespace TelvoNex
{
    public delegate void ProgressVcHandler(int progress, string fileName);
}
