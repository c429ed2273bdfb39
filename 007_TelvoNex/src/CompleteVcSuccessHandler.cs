/*
 * Completion callback signature; VcSqlFsHelper raises it with false on failure or cancel.
 */
namespace TelvoNex
{
    public delegate void CompleteVcSuccessHandler(bool success);
}
