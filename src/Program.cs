/*
 * Reports through its exit code whether a Word document contains tracked revisions. Main attaches
 * to a running Word instance or starts one, polling ScreenUpdating until a new instance answers.
 * It then opens the file read-only, reads Revisions.Count, closes the file without saving and
 * frees the document COM objects through releaseCOMObject. Exit code 0 means no revisions, 1 means
 * at least one, 2 a COM or counting failure, 3 a missing file and 9 a start without arguments.
 */
using System;
using System.Linq;

using Word = Microsoft.Office.Interop.Word;
using Microsoft.Office.Interop.Word;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Threading;

namespace CheckDocTrackRevisions
{
    // 程序返回码定义
    enum ExitCode : int
    {
        /// <summary>
        /// Chosen when the revision count is exactly zero.
        /// </summary>
        Enable = 0,
        Disable = 1,
        Exception = 2,
        FileNotFound = 3,
        InvalidArgument = 4,
        /// <summary>
        /// Returned when no path argument is given, after Word has been attached or started, so
        /// such a run only prepares a Word instance.
        /// </summary>
        StartOk = 9
    }

    class Program
    {

        /***************************************************************
        *description: 程序的主函数
        *
        ***************************************************************/
        [STAThread]
        static void Main(string[] args) 
        {
            Word.Application word;

            // 获取正在运行中的Word应用程序，如果有则使用，如果没有则新增一个
            try
            {
                // 获取已经运行中应用程序(Word)
                word = (Word.Application)Marshal.GetActiveObject("Word.Application");
            }
            catch (Exception)
            { 
                // 最多尝试十次
                int tryNum = 10;

                // 如果没获取到，则创建一个新的
                word = new Word.ApplicationClass();

                // 关闭警告提示
                word.DisplayAlerts = Word.WdAlertLevel.wdAlertsNone;

                // 等待应用程序可用
                while (tryNum > 0)
                {
                    // A freshly created instance may throw COMException until it is ready; each
                    // failure costs one of the ten tries plus a 0.5 s pause, so the wait lasts
                    // about 5 seconds at most.
                    try
                    {
                        // 关闭屏幕更新，如果是使用程序第一次打开Word实例，这里会报COM异常
                        word.ScreenUpdating = false;
                    }
                    catch (COMException)
                    {
                        // 出现了COM异常，剩余尝试次数减一
                        tryNum -= 1;

                        // 让程序暂停0.5秒
                        Thread.Sleep(500);
                        continue;
                    }

                    // 如果没抛出异常则退出循环
                    break;
                }

                // 如果尝试十次都不成功，则释放并退出
                if (tryNum == 0)
                {
                    // 释放COM对象
                    releaseCOMObject(word);

                    // 结束进程
                    Environment.Exit((int)ExitCode.Exception);
                }
            }

            // 如果没输入参数则直接返回
            if (args.Count() == 0)
            {
                Environment.Exit((int)ExitCode.StartOk);
            }

            // Only args[0] is read; further arguments are ignored.
            string openPath = args[0];

            // 判断文件是否存在
            if (!File.Exists(args[0]))
                Environment.Exit((int)ExitCode.FileNotFound); // 文件不存在，运行失败

            // 正在运行中的Word应用程序的文档集合
            Word.Documents wordDocs = word.Documents ;

            Word.Document wordDoc = null ;

            // 打开文件
            try
            {
                // Opening read-only and without the repair dialog keeps the run non-interactive; a
                // COMException ends the process with code 2 before wordDoc is used.
                wordDoc = wordDocs.OpenNoRepairDialog(FileName: openPath,
                                                        ReadOnly: true);
            }
            catch (COMException)
            {
                // 程序异常 
                Environment.Exit((int)ExitCode.Exception);
            }

            // 激活文档
            wordDoc.Activate();         // 激活文档

            // If reading Revisions throws, the count is unknown (-1); the document is still closed
            // and the run exits with Exception.
            int tracked_count = 0;      // 存放文档中的修订数目
            try
            {
                // 统计文档的修订数量
                tracked_count = wordDoc.Revisions.Count;
            }
            catch (Exception) { tracked_count = -1; }


            // 关闭文档
            object missingOpt = Missing.Value ;
            object saveOpt = WdSaveOptions.wdDoNotSaveChanges;        // 不保存
            // The count was already read, so closing with wdDoNotSaveChanges discards any change
            // without affecting the result.
            wordDoc.Close(ref saveOpt, ref missingOpt, ref missingOpt);

            // 释放COM对象
            releaseCOMObject(wordDoc);
            // The document is released before its collection, and both before the exit code is
            // chosen, so a failed count still releases them.
            releaseCOMObject(wordDocs);

            // 修订数目未知，程序异常
            if (tracked_count < 0)
                Environment.Exit((int)ExitCode.Exception);

            // 退出程序
            Environment.Exit(tracked_count == 0 ? (int)ExitCode.Enable : (int)ExitCode.Disable);
        }

        /// <summary>
        /// 释放COM对象
        /// </summary>
        /// <param name="obj"></param>
        protected static void releaseCOMObject(object obj)
        {
            try
            {
                // Null and non-COM values are skipped; FinalReleaseComObject drops all
                // runtime-callable wrapper references at once, and any exception it raises is
                // swallowed.
                if (obj != null && Marshal.IsComObject(obj))
                {
                    Marshal.FinalReleaseComObject(obj);
                }
            }
            catch { }
            finally
            {
                obj = null;
            }
        }

        /// <summary>
        /// 关闭打开的Word程序
        /// </summary>
        /// <param name="word"></param>
        private static bool closeWordApplication(Word.Application word) 
        {
            int tryN = 20;
            object closeOpt = Missing.Value ;

            // The post-decrement test admits tryN values 20 down to 1, so Quit is attempted up to
            // 20 times with 0.5 s after each failure.
            while (tryN-- > 0)
            {

                try
                {
                    // 关闭Word程序
                    word.Quit(ref closeOpt, ref closeOpt, ref closeOpt);

                    // 返回关闭成功
                    return true;
                }
                catch (COMException)
                {
                    // 失败休息0.5s
                    System.Threading.Thread.Sleep(500);
                    continue;
                }
            }

            // Reached only when all 20 attempts threw COMException; other exception types
            // propagate.
            return false;

        }
    }
}
