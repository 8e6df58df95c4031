/*
 * A generic contract that compares settings with another input and yields a TResult.
 */
using System.Linq.Expressions;


namespace SmartFrame.Basic
{
    public interface ICompareSettings<TInput, TResult>
    {
        TResult CompareSettings(TInput other);
    }
}
