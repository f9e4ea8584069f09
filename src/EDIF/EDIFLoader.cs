/*
 * Reads a parenthesised EDIF text file line by line and builds an EDIFNode tree under a root the
 * caller supplies. ProcessLine is a small state machine whose fields carry over between lines.
 * currentNode is the cursor that '(' moves down and ')' moves back up. quoteStarted and prevValue
 * carry a quoted string that spans lines, and currentLineNumber tags each new node. Loading runs
 * either directly through LoadFromFile or on a BackgroundWorker through LoadFromFileAsync.
 * Byte-based progress goes to OnProgress, a cancel request from the handler stops the read after
 * the current line, and Status reports the outcome of the asynchronous run.
 */
using System.ComponentModel;
using System.IO;
using System.Text;
using SDKImporter.Common;

namespace EDIF
{
    /// <summary>
    /// Stays None until an asynchronous load starts; only LoadFromFileAsync and BWCompleted set the
    /// other values.
    /// </summary>
    internal enum LoaderStatus
    {
        None,
        Busy,
        Succeed,
        Error,
        Cancelled
    }

    internal class EDIFLoader
    {
        #region Data

        private int currentLineNumber;
        private bool quoteStarted;
        private StringBuilder prevValue;
        private EDIFNode currentNode;

        #endregion

        #region Status

        private LoaderStatus status;

        public LoaderStatus Status
        {
            get { return status; }
            private set { status = value; }
        }

        #endregion

        #region True function for loading from file.

        private class LoadFromFileArgs
        {
            public string FileName { get; private set; }
            public EDIFNode RootNode { get; private set; }

            public LoadFromFileArgs(string fileName, EDIFNode rootNode)
            {
                FileName = fileName;
                RootNode = rootNode;
            }
        }

        /// <summary>
        /// Status becomes Busy at once, and BWCompleted later sets Succeed, Error or Cancelled. A
        /// new worker is created for each call. Its progress and completion handlers run on the
        /// synchronisation context active at RunWorkerAsync, while parsing runs on a pool thread.
        /// </summary>
        public void LoadFromFileAsync(string fileName, EDIFNode rootNode)
        {
            backgroundWorker = new BackgroundWorker {WorkerReportsProgress = true, WorkerSupportsCancellation = true};
            backgroundWorker.DoWork += BWDoWork;
            backgroundWorker.ProgressChanged += BWProgressChanged;
            backgroundWorker.RunWorkerCompleted += BWCompleted;
            Status = LoaderStatus.Busy;
            backgroundWorker.RunWorkerAsync(new LoadFromFileArgs(fileName, rootNode));
        }

        private void BWDoWork(object sender, DoWorkEventArgs e)
        {
            if (e.Argument is LoadFromFileArgs)
            {
                var args = (LoadFromFileArgs) e.Argument;
                LoadFromFile(args.FileName, args.RootNode);
                // Marking the result as cancelled lets BWCompleted report Cancelled when the
                // handler asked to stop. An exception thrown by LoadFromFile reaches BWCompleted
                // as e.Error instead.
                e.Cancel = backgroundWorker.CancellationPending;
            }
        }

        public void LoadFromFile(string fileName, EDIFNode rootNode)
        {
            if (OnProgress != null)
            {
                // The file length is measured only when a handler is subscribed, since it serves
                // only as the progress total.
                totalCount = new FileInfo(fileName).Length;
            }

            // The root's first value, and so its Name, becomes the file path; the parsed top-level
            // nodes become its children.
            rootNode.AddValue(fileName);
            currentNode = rootNode;
            // The second argument lets the reader detect the encoding from a byte order mark.
            using (var streamReader = new StreamReader(fileName, true))
            {
                Load(streamReader);
            }
            // After loading, the root's Tag holds the number of lines read.
            rootNode.Tag = currentLineNumber;
        }

        private void Load(StreamReader streamReader)
        {
            string line;
            var lineByteCount = 0;
            while ((line = streamReader.ReadLine()) != null)
            {
                if (OnProgress != null)
                {
                    lineByteCount = streamReader.CurrentEncoding.GetByteCount(line);
                }
                ProcessLine(line);

                if (OnProgress != null)
                {
                    var cancel = false;
                    // Each line adds its encoded byte count, plus two for the line break, to the
                    // processed total. A requested cancel ends the read after this line and leaves
                    // the tree partly built.
                    LineProcessed(lineByteCount + 2, out cancel);
                    if (cancel) return;
                }
            }
        }

        private string GetStringBetweenPositions(string line, int posBegin, int posEnd)
        {
            // Removes one level of escaping: a doubled backslash becomes one backslash, and a
            // backslash followed by a quote becomes a quote.
            return line.Substring(posBegin, posEnd - posBegin).Replace("\\\\", "\\").Replace("\\\"", "\"");
        }

        private void ExtractValue(string line, int tokenStart, int tokenEnd, bool extractIfEmpty = false)
        {
            // Empty spans are skipped except at a closing quote, so a pair of quotes with nothing
            // between them still produces an empty-string value.
            if (tokenStart < tokenEnd || (extractIfEmpty && tokenStart <= tokenEnd))
            {
                var value = GetStringBetweenPositions(line, tokenStart, tokenEnd);

                if (prevValue != null)
                {
                    // A quoted string that began on earlier lines is joined to this last piece
                    // with a newline, and the buffer is then cleared.
                    value = string.Concat(prevValue, "\n", value);
                    prevValue = null;
                }

                currentNode.AddValue(value);
            }
        }

        private void ExtractPrevValue(string line, int tokenStart, int tokenEnd)
        {
            // Inside a quote even an empty remainder is kept, so a blank line within a string adds
            // an empty line to it.
            if (tokenStart <= tokenEnd)
            {
                var value = GetStringBetweenPositions(line, tokenStart, tokenEnd);
                if (prevValue != null)
                {
                    prevValue.Append('\n');
                    prevValue.Append(value);
                }
                else
                {
                    prevValue = new StringBuilder(value);
                }
            }
        }

        /// <summary>
        /// tokenStart marks the start of the current token and tokenEnd its end (exclusive). Escaped
        /// characters are skipped so \" does not close a quote.
        /// </summary>
        private void ProcessLine(string line)
        {
            currentLineNumber++;
            if (!quoteStarted)
            {
                // Leading spaces are trimmed only outside a quote, so indentation inside a
                // multi-line string is preserved.
                line = line.TrimStart();
            }
            var tokenStart = 0;
            var tokenEnd = 0;
            var slashFound = false;
            for (var pos = 0; pos < line.Length; pos++)
            {
                // The character after a backslash is taken literally and stays part of the token,
                // so an escaped quote or parenthesis never acts as a delimiter.
                if (slashFound)
                {
                    slashFound = false;
                    tokenEnd = pos + 1;
                    continue;
                }
			
                if (line[pos] == '\\')
                {
                    slashFound = true;
                    tokenEnd = pos + 1;
                    continue;
                }

                if (quoteStarted)
                {
                    if (line[pos] == '"')
                    {
                        // The closing quote ends the string even when it is empty; the quote marks
                        // themselves are never stored.
                        ExtractValue(line, tokenStart, tokenEnd, true);
                        tokenStart = pos + 1;
                        quoteStarted = false;
                    }
                }
                else
                {
                    if (line[pos] == '"')
                    {
                        ExtractValue(line, tokenStart, tokenEnd);
                        tokenStart = pos + 1;
                        quoteStarted = true;
                    }
                    else if (line[pos] == '(')
                    {
                        ExtractValue(line, tokenStart, tokenEnd);
                        tokenStart = pos + 1;
                        // The new child becomes the cursor and is tagged with the line on which
                        // its '(' appears. Any value just before the '(' has already gone to the
                        // parent.
                        currentNode = currentNode.AddChild(currentLineNumber);
                    }
                    else if (line[pos] == ')')
                    {
                        ExtractValue(line, tokenStart, tokenEnd);
                        tokenStart = pos + 1;
                        if (currentNode.Parent == null)
                            throw new EDIFException(string.Format("Unbalanced ')' at line {0}.", currentLineNumber));
                        currentNode = currentNode.Parent;
                    }
                    else if (line[pos] == ' ')
                    {
                        ExtractValue(line, tokenStart, tokenEnd);
                        tokenStart = pos + 1;
                    }
                    else if (line[pos] == ';')
                    {
                        // Everything from the token start to the line end, including the ';', is
                        // stored as one value, and scanning of the line stops. For example, (a
                        // ;note stores a and then ;note.
                        ExtractValue(line, tokenStart, line.Length);
                        return;
                    }
                }
                tokenEnd = pos + 1;
            }

            // A string still open at the line end is buffered in prevValue; otherwise any pending
            // token is flushed. For example, a quote opened before ab at the end of one line and
            // closed after cd on the next yields ab and cd joined by a newline.
            if (quoteStarted)
            {
                ExtractPrevValue(line, tokenStart, tokenEnd);
            }
            else
            {
                ExtractValue(line, tokenStart, tokenEnd);
            }
        }

        #endregion

        #region Progress status

        private BackgroundWorker backgroundWorker;

        private long totalCount;
        private long processedCount;

        public event ProgressDelegate OnProgress;

        private void BWCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Status = LoaderStatus.Error;
            }
            else if (e.Cancelled)
            {
                Status = LoaderStatus.Cancelled;
            }
            else
            {
                Status = LoaderStatus.Succeed;
            }
        }

        private void BWProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Setting Cancel in the handler requests cancellation, which Load sees at its next
            // progress check, so a few more lines may still be parsed.
            var progressArgs = (ProgressEventArgs) e.UserState;
            OnProgress(this, progressArgs);
            if (progressArgs.Cancel)
            {
                backgroundWorker.CancelAsync();
            }
        }

        private void DoProgress(out bool cancel)
        {
            cancel = false;
            if (OnProgress != null)
            {
                var args = new ProgressEventArgs(totalCount, processedCount);
                if (backgroundWorker != null)
                {
                    // Percent done, truncated: 500 of 2000 bytes gives 25.
                    var progress = (int) (((float) processedCount/totalCount)*100);

                    backgroundWorker.ReportProgress(progress, args);
                    cancel = backgroundWorker.CancellationPending;
                }
                else
                {
                    // When no worker exists, the handler is called inline and its Cancel flag is
                    // read straight back.
                    OnProgress(this, args);
                    cancel = args.Cancel;
                }
            }
        }

        private void LineProcessed(int byteCount, out bool cancel)
        {
            processedCount += byteCount;
            DoProgress(out cancel);
        }

        #endregion
    }
}
