/*
 * Watches each configured file that exists at startup for creation and writes, and passes each
 * event to one handler supplied by the caller. An event reaches the handler only when the file's
 * content hash differs from the last one handled for that path. The constructor sets up all
 * watchers at once. Each event then runs under a lock on the instance, which serializes handling
 * and guards the shared map from path to hash.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using SyvoVio.Commons.config;
using SyvoVio.Commons.util;

namespace SyvoVio.Schema.Excel
{
    public class ExcelSchemaFileWatcher
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        SysConfig _sysConfig;
        private FileSystemEventHandler _handler;
        List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();
        /// <summary>
        /// Maps a file's full path to the MD5 of the content last passed to the handler; no entry
        /// is ever removed.
        /// </summary>
        private Dictionary<string, string> fileSigns = new Dictionary<string, string>();

        public ExcelSchemaFileWatcher(SysConfig sysConfig, FileSystemEventHandler handler)
        {
            this._sysConfig = sysConfig;
            this._handler = handler;

            InitFileWatcher();
        }

        private void InitFileWatcher()
        {
            ExcelSchema excelSchema = _sysConfig.excelSchema;
            // With no configured files, no watcher is created and the handler is never called.
            if (excelSchema.watchFiles == null || excelSchema.watchFiles.Length == 0)
            {
                return;
            }
            foreach (string file in excelSchema.watchFiles)
            {
                if (string.IsNullOrEmpty(file))
                {
                    continue;
                }
                // A file missing at startup is logged and skipped, and it is not picked up if it
                // appears later.
                if (!File.Exists(file))
                {
                    log.Warn("传称文件 {0}不存在，请检查", file);
                    continue;
                }
                FileSystemWatcher watcher = new FileSystemWatcher();

                watcher.IncludeSubdirectories = false;
                //过滤器 只关心文件的以下动作 
                watcher.Path = Path.GetDirectoryName(file);
                // A directory watch filtered on the bare file name limits events to that one file.
                watcher.Filter = Path.GetFileName(file);

                // LastAccess is left out: reading the file (OnFileChanged does) would raise it again.
                watcher.NotifyFilter = (NotifyFilters.LastWrite
                    | NotifyFilters.FileName
                    | NotifyFilters.DirectoryName);

                // Only creation and change are subscribed, so renames and deletes never reach the
                // handler.
                watcher.Created += OnFileChanged;
                watcher.Changed += OnFileChanged;
                watcher.EnableRaisingEvents = true;

                watchers.Add(watcher);
            }
        }

        public void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            if (_handler == null)
            {
                return;
            }
            // 对文件签名并防抖
            // 同一个文件先对签名比较，相同则判断为重复
            lock (this)
            {
                // If the read fails, for example because the writer still holds the file, the
                // error is logged and the event is dropped without recording a hash, so a later
                // event tries again.
                try
                {
                    log.Info("开始处理文件变化: " + e.FullPath);

                    // One save can raise several Changed events; when they carry the same bytes,
                    // the later ones match the stored hash and return here.
                    string fileMd5 = Md5Util.Md5(IOUtil.readFromFile(e.FullPath));
                    if (fileSigns.ContainsKey(e.FullPath)
                        && fileSigns[e.FullPath].Equals(fileMd5))
                    {
                        log.Warn("文件" + e.FullPath + "已经处理过，签名: " + fileMd5 + "，本次忽略");
                        return;
                    }
                    log.Info("准备处理文件: " + e.FullPath);
                    // The hash is recorded before the handler runs, so the same content counts as
                    // handled even if the handler throws.
                    fileSigns[e.FullPath] = fileMd5;
                    _handler(sender, e);
                }
                catch (Exception exp)
                {
                    log.Error(exp);
                }

            }
        }
    }
}
