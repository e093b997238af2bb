using System;
using System.Linq.Expressions;

namespace Selnevel.BRIDEMEX.MC.Node
{
    /// <summary>
    /// supporting class for grid view.
    /// assign proper fields with CX_XX string value
    /// and fetch its value accoding to the CX_XX string name.
    /// </summary>
    public static class CounterUiUtil
    {
        /// <summary>
        /// getting the value of property by its string name.
        /// </summary>
        /// <typeparam name="TSource">DeviceDailyCounter</typeparam>
        /// <typeparam name="TProperty">string</typeparam>
        /// <param name="propertyName">string value like 'C01','C02'</param>
        /// <returns></returns>
        public static Expression<Func<TSource, TProperty>> CreateLambdaMemberAccessor<TSource, TProperty>(string propertyName)
        {
            ParameterExpression parameter = Expression.Parameter(typeof(TSource));
            // Expression.Property throws if TSource has no property with this exact name.
            return Expression.Lambda<Func<TSource, TProperty>>(Expression.Property(parameter, propertyName), parameter);
        }

        /// <summary>
        /// returns index calculated from string name.
        /// </summary>
        /// <param name="name">CXX string value</param>
        /// <returns>integer XX value.</returns>
        public static int GetIndex(string name)
        {
            // Requires at least three characters; a shorter or empty name throws. Any other shape
            // returns 0.
            if ('C' == name[0] && Char.IsDigit(name[1]) && Char.IsDigit(name[2]))
            {
                // Parses everything after 'C', so "C05" gives 5 and "C123" gives 123.
                return int.Parse(name.Substring(1));
            }
            return 0;
        }
    }
}
