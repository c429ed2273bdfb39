/*
 * Filter operators grouped by tens, each group counting up by one: null checks from 1, comparisons
 * from 10 (Greater is 11), text matches from 20, date comparisons from 30.
 */
using System.Web;

namespace Galvetix.Base.ListFiltering
{
    public enum Condition
    {
        IsNull = 1,
        IsNotNull,

        Equal = 10,
        Greater,
        GreaterEqual,
        Less,
        LessEqual,
        NotEqual,

        Like = 20,
        StartsWith,
        EndsWith,
        NotLike,

        EqualDate = 30,
        GreaterDate,
        GreaterEqualDate,
        LessDate,
        LessEqualDate
    }
}
