/*
 * Callback signature that receives whether an operation finished successfully.
 */
namespace TelvoNex
{
    public delegate void CompleteSuccessHandler(bool success);
}
