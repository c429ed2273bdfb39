/*
 * Time units for an offset; Seconds is the default value 0.
 */
namespace Galvetix.Base.Configuration
{
    public enum OffsetType { Seconds, Minutes, Hours, Days }
}
