// Stand-in for the Jalrinix.Utility expression helper (not available here): evaluates a condition with System.Linq.Dynamic.Core.
using System.Globalization;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;

namespace Jalrinix.Utility.Expressions
{
    public static class DynamicExpressionHelper
    {
        /// <summary>
        /// Evaluates a boolean expression over <c>value</c>: a double when the text parses as a
        /// number, else the text ("value > 80" with "85.5" is true). An invalid expression throws.
        /// </summary>
        public static bool GetBooleanResult(string expression, string value)
        {
            object argument = double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)
                ? number
                : value;
            var parameter = Expression.Parameter(argument?.GetType() ?? typeof(string), "value");
            var lambda = DynamicExpressionParser.ParseLambda(new[] { parameter }, typeof(bool), expression);
            return (bool)lambda.Compile().DynamicInvoke(argument);
        }
    }
}
