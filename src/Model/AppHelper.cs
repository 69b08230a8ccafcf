/*
 * Static helpers shared by the model classes: logging a dump file's path and text, running an
 * action with exceptions handed to an optional handler, copying writable property values between
 * two objects of one type, removing items from a collection while keeping order, rejecting null
 * strings, and splitting text on line feeds. The methods keep no state and do not call one
 * another.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace ConfigEditor.Model
{
    /// <summary>各Modelで使うヘルパー</summary>
    public class AppHelper
    {
        /// <summary>
        /// ログにダンプファイルのパスと内容を出力する
        /// </summary>
        /// <param name="filepath">ダンプファイルのパス</param>
        public static void LogDumpFile(string filepath)
        {
            AppLog.Info(filepath);
            using (var sr = new StreamReader(filepath))
            {
                // The whole file is read into one string and logged as a single entry; the using
                // block closes the reader afterwards.
                AppLog.Info(sr.ReadToEnd());
            }
        }

        /// <summary>
        /// ログにダンプのラベルと内容を出力する
        /// </summary>
        /// <param name="filename">一時ファイルの名前</param>
        /// <param name="text">一時ファイルの内容</param>
        public static void LogDump(string filename, string text)
        {
            AppLog.Info(filename);
            AppLog.Info(text);
        }

        /// <summary>
        /// 安全にメソッドを呼び出す
        /// </summary>
        /// <param name="executeAction">メソッド</param>
        /// <param name="errorAction">エラー発生時のアクション</param>
        public static void SafeExecute(Action executeAction, Action<Exception> errorAction = null)
        {
            try
            {
                executeAction();
            }
            catch (Exception ex)
            {
                // With no handler the exception is swallowed and the caller carries on as if the
                // action had succeeded.
                errorAction?.Invoke(ex);
            }
        }

        /// <summary>
        /// プロパティのみをコピーする
        /// </summary>
        /// <typeparam name="T">クラス名</typeparam>
        /// <param name="src">コピー元のオブジェクト</param>
        /// <param name="dst">コピー先のオブジェクト</param>
        public static void CopyProperties<T>(T src, T dst)
        {
            // Only public properties of the static type T are visited, so properties that exist
            // only on a derived runtime type are not copied; CanWrite filters out read-only ones.
            foreach (var p in typeof(T).GetProperties().Where(p => p.CanWrite))
            {
                // The value is assigned as returned, so a reference-type property ends up pointing
                // at the same object in src and dst.
                p.SetValue(dst, p.GetValue(src, null), null);
            }
        }

        /// <summary>
        /// 指定した要素を削除する
        /// </summary>
        /// <typeparam name="T">クラス名</typeparam>
        /// <param name="collection">元のコレクション</param>
        /// <param name="removeCollection">削除するコレクション</param>
        /// <remarks>Collection.Remove()を使うと要素が混ざってしまうため</remarks>
        public static void DeleteCollectionElement<T>(Collection<T> collection, IEnumerable<T> removeCollection)
        {
            // The kept items are gathered first, in their original order, using Contains with
            // default equality; every item equal to one in removeCollection is dropped, so for
            // example [a, b, a, c] minus [a] gives [b, c].
            List<T> remaining = collection.Where(x => !removeCollection.Contains(x)).ToList();
            collection.Clear();
            remaining.ForEach(x => collection.Add(x));
        }

        /// <summary>nullを許容しない文字列型にする</summary>
        /// <param name="str">string型の値</param>
        /// <returns>元の値 or 例外(※nullの場合)</returns>
        public static string NotNullString(string str)
        {
            if (str == null)
            {
                throw new ApplicationException("文字列型がnull");
            }
            return str;
        }

        /// <summary>改行での文字列分割</summary>
        /// <param name="lines">元の文字列</param>
        /// <returns>分割文字列配列</returns>
        public static string[] SplitNewLine(string lines)
        {
            // Only '\n' separates, so for CRLF text each piece but the last keeps a trailing '\r',
            // e.g. "a\r\nb" gives ["a\r", "b"]; empty pieces are kept.
            return lines.Split(new char[] {'\n'}, StringSplitOptions.None);
        }

        /// <summary>改行での文字列分割（空文字削除）</summary>
        /// <param name="lines">元の文字列</param>
        /// <returns>空文字削除後の分割文字列配列</returns>
        public static string[] SplitNewLineRemoveEmpty(string lines)
        {
            return lines.Split(new char[]{'\n'}, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
