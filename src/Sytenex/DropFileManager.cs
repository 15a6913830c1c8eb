/*
 * Reads dropped local files as data URLs and completes an Await once they have loaded.
 * ReadLocalFilesAw sets a counter to the file count and starts one FileReader per file; each
 * successful load hands the file and its data-URL text to fn and counts down, calling Done at
 * zero. A read error logs a reason and throws on the Await instead.
 */
using System;
using System.Runtime.CompilerServices;
using Awaiter;
using Sytenex.Classes;
namespace Sytenex
{
    public class DropFileManager
    {
        private int _uploadCnt;

        public void ReadLocalFilesAw(Await awp, System.Collections.Generic.List<LocalFile> files, Action<LocalFile, string> fn)
        {
            _uploadCnt = files.Count;
            // An empty list completes at once, since no reader will ever count down.
            if (_uploadCnt == 0) awp.Done();

            foreach (LocalFile file in files)
            {
                UploadOneAw(awp, file, fn);
            }
        }

        void UploadOneAw(Await awp, LocalFile file, Action<LocalFile, string> fn)
        {
            var fnargs = "FileUploader.UploadOneAw";
            var reader = (LocalReader)Script.Literal("new FileReader()");

            reader.onerror = delegate(LReaderEvent e)
                {
                    var code = (int)Script.Literal("{0}.error.code", e.target);
                    string reason = "";
                    // Maps the reader's error code to a message; codes not listed leave the reason
                    // empty.
                    switch (code)
                    {
                        case 1:
                            reason = file.name + " not found.";
                            break;
                        case 2:
                            reason = file.name + " has changed on disk, please re-try.";
                            break;
                        case 3:
                            reason = "Upload cancelled.";
                            break;
                        case 4:
                            reason = "Cannot read " + file.name + ".";
                            break;
                        case 5:
                            reason = "File too large for browser to upload.";
                            break;
                    }
                    Inform.Error("Error reading local file: {0}", reason);
                    var ex = Exceptions.Error("Ajax Load Error", reason, fnargs);
                    awp.ThrowEx(ex);
                };
            reader.onloadend = delegate(LReaderEvent e)
                {
                    // A file that failed went to onerror only.
                    if (Script.Literal("{0}.error", e.target) != null) return;
                    if (fn != null) fn(file, (string)Script.Literal("{0}.result", e.target));

                    // Only error-free loads count down, so Done follows the last of them; a failed
                    // read reports through ThrowEx instead.
                    if ((_uploadCnt -= 1) <= 0)
                        awp.Done();
                };
            // The file is read as a data URL, so the text passed to fn embeds the content.
            reader.readAsDataURL(file);
        }
    }
}
