/*
 * Moves or copies a file onto a destination that may already exist, and lets a CancellationToken
 * stop the work. The move checks the token once, up front; the copy checks it after every buffered
 * read, then deletes its partial output and rethrows.
 */
using System;
using System.IO;
using System.Threading;

namespace Brarovo.Framework.Windows
{
    public static class FileEx
    {
        private const int BufferSize = 81920;

        /// <summary>
        /// Перемещает файл, заменяя существующий; до начала перемещения проверяет отмену.
        /// </summary>
        public static void MoveWithProgress(string source, string destination, CancellationToken token = default(CancellationToken))
        {
            token.ThrowIfCancellationRequested();
            // File.Move fails when the destination exists, so an existing file is deleted first to
            // get replace behaviour.
            if (File.Exists(destination))
                File.Delete(destination);
            File.Move(source, destination);
        }

        /// <summary>
        /// Копирует файл, заменяя существующий; при отмене останавливается и удаляет недописанную копию.
        /// </summary>
        public static void CopyWithProgress(string source, string destination, CancellationToken token = default(CancellationToken))
        {
            try
            {
                using (var input = File.OpenRead(source))
                using (var output = File.Create(destination))
                {
                    var buffer = new byte[BufferSize];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // The check sits between read and write, so once cancellation is seen, the
                        // last buffer read is never written; an empty source never reaches this
                        // check.
                        token.ThrowIfCancellationRequested();
                        output.Write(buffer, 0, read);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Both streams are already disposed here because the using blocks end inside the
                // try, so no open handle blocks the deletion.
                File.Delete(destination);
                throw;
            }
        }
    }
}
