/*
 * Callback signature carrying a progress value and a file name.
 */
namespace TelvoNex
{
    public delegate void ProgressHandler(int progress, string fileName);
}
