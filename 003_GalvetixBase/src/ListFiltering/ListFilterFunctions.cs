/*
 * Delegates that map input data into output data, either as whole lists or one record at a time,
 * each receiving the output to fill and returning it.
 */
using System.Collections.Generic;

namespace Galvetix.Base.ListFiltering
{
    public delegate IList<TOut> MapListFunction<TIn, TOut>(IList<TIn> inData, IList<TOut> outData);

    public delegate TOut MapRecordFunction<in TIn, TOut>(TIn inData, TOut outData);
}
