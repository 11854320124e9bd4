/*
 * Calls an instance method that takes no arguments, looked up by name on the target's runtime
 * type.
 */
using System.Reflection;

namespace Beldevo.Year_2020_Rep.Formula.Service
{
    /// <summary>
    /// 按名称调用方法
    /// </summary>
    public class InvokeMethodHelper
    {
        /// <summary>
        /// 调用目标的无参方法（公开或私有）
        /// </summary>
        public object InvokeMethod(object target, string methodName)
        {
            // Both public and non-public instance methods with an empty parameter list are
            // searched; static methods and overloads with parameters are not matched.
            MethodInfo method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[0], null);
            return method.Invoke(target, null);
        }
    }
}
