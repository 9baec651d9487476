/*
 * Buffers log lines in the shared Global.JournalQueue and writes them out to hourly text files.
 * WriteFile echoes each line to the console and adds it to the queue under a lock. QueueWriteFile
 * is an endless loop that needs a thread of its own; it drains the queue into
 * Log/prileVex_yyyyMMddHH.txt under the application base directory. Queued lines reach disk only
 * while that loop is running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace prileVex.Helper
{
    public static class FileHelper
    {
        /// <summary>  
        /// 记录日志，写入本地文件  
        /// </summary>  
        /// <param name="content">需记录的内容</param>  
        public static void WriteFile(string content)
        {
            Console.WriteLine(content);
            // The lock on the queue object pairs with the Dequeue in QueueWriteFile, because a
            // Queue is not safe for concurrent Enqueue and Dequeue.
            lock (Global.JournalQueue) Global.JournalQueue.Enqueue(content);
        }

        /// <summary>
        /// 队列写
        /// </summary>
        public static void QueueWriteFile()
        {
            bool isCreateDir = true;
            while (true)
            {
                Thread.Sleep(1500);
                if (Global.JournalQueue.Count > 0)
                {
                    // The file name uses the hour of the write, not the hour the line was logged.
                    // Each hour gets a new file, and the file is opened in append mode.
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "prileVex_" + DateTime.Now.ToString("yyyyMMddHH") + ".txt");

                    try
                    {
                        if (isCreateDir)
                        {
                            string dirPath = Path.GetDirectoryName(path);
                            if (!Directory.Exists(dirPath))
                            {
                                Console.WriteLine("创建目录:");
                                Directory.CreateDirectory(dirPath);
                            }
                            // The directory check runs until it succeeds once and is then skipped
                            // on every later pass.
                            isCreateDir = false;
                        }
                        //创建数据流writer 

                        StreamWriter writer = new StreamWriter(path, append: true);
                        // Only the count taken here is written. Lines enqueued while this batch is
                        // being written wait for the next pass.
                        int count = Global.JournalQueue.Count;
                        while (count > 0)
                        {
                            count--;
                            string content;
                            lock (Global.JournalQueue) content = Global.JournalQueue.Dequeue();
                            // Each entry gets a culture-invariant timestamp of when it was
                            // written, followed by a blank line that separates it from the next
                            // entry.
                            writer.WriteLine(DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\r\n" + content + "\r\n\r\n");
                        }
                        writer.Close();
                    }
                    catch (Exception ex)
                    {
                        // Write errors go only to the console. Entries already dequeued in the
                        // failed batch are not put back.
                        Console.WriteLine("写入日志异常：" + ex);
                    }
                }
            }
        }
    }
}
