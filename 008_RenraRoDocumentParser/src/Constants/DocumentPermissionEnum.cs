/*
 * Access levels a document can have, numbered in steps of ten.
 */
namespace RenraRo.DocumentParser.Constants
{
    public enum DocumentPermissionEnum
    {
        PublicAll = 10,
        PublicRegistered = 20,
        OnlyAuthor = 30
    }
}
