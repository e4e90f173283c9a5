/*
 * Gives each test class deriving from it a fresh empty temporary directory as the current
 * directory, then restores the old directory and deletes the temporary one on dispose.
 */
using System;
using System.IO;
using Xunit;

// 测试切换当前目录并共用串口，不能并行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ModuleCali.Tests
{
    /// <summary>在空的临时目录中运行，结束后恢复</summary>
    public abstract class WorkingDirectory : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the directory in
        /// use before it is changed.
        /// </summary>
        readonly string previous = Environment.CurrentDirectory;
        /// <summary>
        /// The Guid makes the name unique for each instance.
        /// </summary>
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "ModuleCali.Tests." + Guid.NewGuid().ToString("N"));

        protected WorkingDirectory()
        {
            Directory.CreateDirectory(Dir);
            Environment.CurrentDirectory = Dir;
        }

        public void Dispose()
        {
            // The old directory is restored first, so the temporary directory is no longer current
            // when it is deleted with its contents.
            Environment.CurrentDirectory = previous;
            Directory.Delete(Dir, true);
        }
    }
}
