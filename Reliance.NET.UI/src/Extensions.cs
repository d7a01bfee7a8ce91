/*
 * Extension helpers that await a WaitHandle as a Task through a thread-pool wait, and that put
 * spaces into camel-case text.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Reliance.NET.UI
{
    /// <summary>
    /// Extension class to wait on an <see cref="WaitHandle"/>
    /// </summary>
    /// <see href="https://stackoverflow.com/questions/18756679/how-to-await-a-waithandle"/>
    public static class Extensions
    {
        public static Task WaitOneAsync(this WaitHandle waitHandle)
        {
            if (waitHandle == null)
                throw new ArgumentNullException(nameof(waitHandle));

            var tcs = new TaskCompletionSource<bool>();
            // The timeout is -1 and execute-once is set, so the task completes only when the
            // handle is signalled. The registration is then released.
            var rwh = ThreadPool.RegisterWaitForSingleObject(waitHandle,
                delegate { tcs.TrySetResult(true); }, null, -1, true);
            var t = tcs.Task;
            t.ContinueWith((antecedent) => rwh.Unregister(null));
            return t;
        }


        public static string SplitCamelCase(this string input)
        {
            // "PrintDriver" becomes "Print Driver". The Trim removes the space put before the
            // leading capital.
            return Regex.Replace(input, "([A-Z])", " $1", RegexOptions.Compiled).Trim();
        }
    }
}
