/*
 * Small helpers shared by the models: display names for enum members, an eager ForEach, and
 * newline splitting handed on to AppHelper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace ConfigEditor.Model
{
    /// <summary>各Modelで使う拡張メソッド</summary>
    public static class Extensions
    {
        /// <summary>列挙値のDisplay属性の名前を返す</summary>
        /// <param name="value">列挙値</param>
        /// <returns>表示名</returns>
        public static string GetDisplayName(this Enum value)
        {
            // Looks up the enum's field by the value's member name and returns the Name of its
            // DisplayAttribute.
            return value.GetType().GetField(value.ToString()).GetCustomAttribute<DisplayAttribute>().Name;
        }

        /// <summary>各要素にアクションを実行する</summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            // Runs at once in enumeration order; an exception thrown by the action stops the
            // remaining items.
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>改行での文字列分割</summary>
        public static string[] SplitNewLine(this string lines)
        {
            return AppHelper.SplitNewLine(lines);
        }
    }
}
