/*
 * Draws a stack of live progress bars in the console, one entry per Spawn call, redrawn by a
 * one-shot timer every eighth of a second. Each redraw starts at the cursor row recorded at
 * construction. It writes the rendered lines of the bars not yet settled, then blanks the rows
 * down to the window bottom. Bars that finished in an unbroken run at the top are skipped and no
 * longer redrawn. Callers only change ProgressBar state through Report, Success and Failed, and
 * Render turns that state into colored segments laid out as a bar column plus an input column and
 * an optional output column.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Valbera.CLI.Progress
{
    /// <summary>
    /// Bridges any IProgress&lt;T&gt; to a bar by converting each value with Convert.ToInt32, so T
    /// must be convertible to int.
    /// </summary>
    internal class Progress<T> : IProgress<T>
    {
        private readonly ProgressBarManager.ProgressBar _progressBar;

        public Progress(ProgressBarManager.ProgressBar progressBar)
        {
            _progressBar = progressBar;
        }

        public void Report(T value)
        {
            _progressBar.Report(Convert.ToInt32(value));
        }
    }

    public class ProgressBarManager : IDisposable
    {
        private readonly TimeSpan _animationInterval = TimeSpan.FromSeconds(1.0/8);
        private readonly Timer timer;

        bool _disposed;
        private readonly int _originalWindowTop;
        private readonly int _originalWindowBottom;
        private readonly int _originalCursorTop;
        /// <summary>
        /// Row after the last drawn line. It stays null until a redraw has written something, which
        /// is how Dispose tells whether anything was drawn.
        /// </summary>
        private int? _lastLine;
        private readonly bool _clearOnDispose;
        private readonly bool _hidden;
        /// <summary>
        /// Milliseconds a bar must have run before anything is drawn; 0 disables the delay.
        /// </summary>
        private readonly int _debouncer;
        private readonly List<ProgressBar> _progressBars = new List<ProgressBar>();
        /// <summary>
        /// Rows and bars of the leading run of finished bars; both only grow, so those rows keep
        /// their last drawn state.
        /// </summary>
        private int _finishedLine = 0;
        private int _finishedProgressBar = 0;

        public ProgressBarManager(bool clearOnDispose = false, bool hidden = false, int debouncer = 0)
        {
            _clearOnDispose = clearOnDispose;
            _hidden = hidden;
            _debouncer = debouncer;

            // Window geometry and the timer exist only for a visible, non-redirected console;
            // otherwise timer stays null and nothing is drawn.
            if (!Console.IsOutputRedirected && !_hidden)
            {
                _originalCursorTop = Console.CursorTop;
                _originalWindowTop = Console.WindowTop;
                // The window bottom is fixed at construction, so later scrolling or resizing is
                // not tracked.
                _originalWindowBottom = Console.WindowHeight + _originalWindowTop;

                // One-shot timer: ResetTimer rearms it after each tick, so ticks never overlap.
                timer = new Timer(TimerHandler);

                Console.CursorVisible = false;

                ResetTimer();
            }
        }

        /// <summary>
        /// Writes full-width blank rows from cursorTop up to the row before the window bottom,
        /// erasing stale lines below the bars. Example: window rows 0–29 and cursorTop 25 blank
        /// rows 25 through 28.
        /// </summary>
        private void ResetToBottom(ref int cursorTop)
        {
            var eraser = new string(' ', Console.WindowWidth); // clear to end
            if (cursorTop >= _originalWindowBottom - 1)
                return;
            do
            {
                Console.Write(eraser);
            } while (++cursorTop < _originalWindowBottom - 1);
        }

        private void WriteLine(Line line)
        {
            var oldForeground = Console.ForegroundColor;
            var oldBackground = Console.BackgroundColor;
            var lineLength = 0;
            foreach (var segment in line)
            {
                if (segment.Foreground != null)
                    Console.ForegroundColor = (ConsoleColor)segment.Foreground;
                if (segment.Background != null)
                    Console.BackgroundColor = (ConsoleColor)segment.Background;
                Console.Write(segment.Text);
                lineLength += segment.Text.Length;
                Console.ForegroundColor = oldForeground;
                Console.BackgroundColor = oldBackground;
            }
            // Pads with spaces to the window width, so text left by a longer earlier line is
            // overwritten.
            Console.Write(new string(' ', Console.WindowWidth - lineLength));
        }

        private void TimerHandler(object state)
        {
            // Locking on the timer serialises redraws with Spawn and Dispose; a tick that arrives
            // after disposal draws nothing.
            lock (timer)
            {
                if (_disposed)
                    return;
                this.Update();
                ResetTimer();
            }
        }
        private void Clear()
        {
            var cursorTop = _originalCursorTop;
            Console.SetCursorPosition(0, cursorTop);
            ResetToBottom(ref cursorTop);
        }

        private void Update()
        {
            try
			{
				if (_hidden)
					return;
                if (Console.IsOutputRedirected)
                    return;
                if (!_progressBars.Any())
                	return;


                // With a debouncer set, drawing waits until at least one bar has run that long.
                if (_debouncer > 0 && _progressBars.All(e => e.Stopwatch.ElapsedMilliseconds < _debouncer))
                    return;

                // Starts below the rows of bars that finished in order.
                var cursorTop = _originalCursorTop + _finishedLine;
                var atUnfinished = false;
                foreach (var progressBar in _progressBars.Skip(_finishedProgressBar).ToArray())
                {
                    var lines = progressBar.Render();

                    foreach (var line in lines)
                    {

                        Console.SetCursorPosition(0, cursorTop++);
                        WriteLine(line);
                    }

                    // Only the leading run of finished bars is skipped next time; once an
                    // unfinished bar is met, later finished bars keep being redrawn. Example: if A
                    // is done, B is running and C is done, only A's lines are added to
                    // _finishedLine.
                    if (!atUnfinished)
                    {
                        if (!progressBar.IsFinished)
                        {
                            atUnfinished = true;
                        }
                        else
                        {
                            _finishedProgressBar++;
                            _finishedLine += lines.Length;
                        }
                    }
                }

                _lastLine = cursorTop;

                ResetToBottom(ref cursorTop);
            }
            catch (Exception)
            {
            }
        }

        public ProgressBar Spawn(string message)
        {
            return this.Spawn(new[] { message });
        }

        public ProgressBar Spawn(string[] input)
        {
            var progressBar = new ProgressBar(input);
            // Shares the timer's lock with redraws; without a timer there are no redraws, so the
            // list itself serves as the lock.
            lock ((object)timer ?? _progressBars)
                _progressBars.Add(progressBar);
            return progressBar;
        }

        private void ResetTimer()
        {
            // Due after one interval with an infinite period (-1 ms), so each arming fires once.
            timer.Change(_animationInterval, TimeSpan.FromMilliseconds(-1));
        }

        public void Dispose()
        {
            if (!Console.IsOutputRedirected && !_hidden)
            {
                // Marks the manager disposed under the timer lock. It then either erases
                // everything drawn or draws one last frame, and places the cursor accordingly.
                lock (timer)
                {
                    _disposed = true;
                    if (_lastLine != null)
                    {
                        if (_clearOnDispose)
                        {
                            Clear();
                            Console.SetCursorPosition(0, _originalCursorTop);
                        }
                        else
                        {
                            Update();
                            Console.SetCursorPosition(0, (int)_lastLine);
                        }
                    }
                }
                // Restores the cursor hidden in the constructor.
                Console.CursorVisible = true;
            }
        }

        /// <summary>
        /// Holds one job's progress (0–100, or null when unknown), its elapsed time and its finish
        /// state; Render builds the lines from that state.
        /// </summary>
        public class ProgressBar : IProgress<int?>
        {
            private const ConsoleColor TextColor = ConsoleColor.White;
            private const ConsoleColor FailedColor = ConsoleColor.Red;
            private const ConsoleColor SuccessColor = ConsoleColor.Cyan;
            private const ConsoleColor StatsColor = ConsoleColor.DarkGreen;
            private const ConsoleColor InProgressColor = ConsoleColor.Cyan;
            private const ConsoleColor FinishedColor = ConsoleColor.Gray;

            protected int? _currentProgress = 0;
            readonly string[] _input;
            string[] _output;
            OutputState _outputState;
            private bool _finished;
            private int _indetPos = 0;
            public int? CurrentProgress { 
                get { return _currentProgress; }
            }
            public bool IsFinished { get { return _finished; } }
            public Stopwatch Stopwatch { get; set; }

            public ProgressBar(string[] input)
            {
                _input = input;
                _output = null;
                _outputState = OutputState.None;
                Stopwatch = new Stopwatch();
                Stopwatch.Start();
            }

            public void Report(int? value)
            {
                // Clamps to 0–100, so 140 becomes 100 and -5 becomes 0; null stays null and means
                // progress is unknown.
                value = (value == null) ? value : Math.Max(0, Math.Min(100, (int)value));
                _currentProgress = value;
            }
            public void Success(string message = null)
            {
                if (message == null)
                {
                    Success((string[])null);
                }
                else
                {
                    Success(new[] { message });
                }
            }

            public void Success(string[] output)
            {
                _finished = true;
                _output = output;
                // Success shows a full bar, while Failed keeps the last reported progress.
                _currentProgress = 100;
                _outputState = OutputState.Success;
                Stopwatch.Stop();
            }
            public void Failed(string message)
            {
                _finished = true;
                _output = new[] { message };
                _outputState = OutputState.Failed;
                Stopwatch.Stop();
            }

            private enum OutputState
            {
                None = 0,
                Success = 1,
                Failed = 2
            }

            /// <summary>
            /// Wraps the bar for callers that report another numeric type.
            /// </summary>
            public IProgress<T> AsProgress<T>()
            {
                return new Progress<T>(this);
            }

            internal Line[] Render()
            {
                //create indetermenate progress bar
                var barSize = 20;
                string barStr;
                string progressStr;

                // Unknown progress draws a 2-cell block that moves one step right per render and
                // then wraps. With barSize 20 there are 10 positions; position 3 gives 6 light
                // cells, 2 solid cells and 12 light cells.
                if (!_currentProgress.HasValue)
                {
                    var step = 2;
                    var maxPos = barSize / step;

                    barStr = new string('░', _indetPos * step) +
                             new string('█', step) +
                             new string('░', ((maxPos - _indetPos - 1) * step));
                    _indetPos = (_indetPos + 1) % maxPos;
                    progressStr = "    ";
                }
                else
                {
                    // Example: 45% gives (int)(0.45 × 20) = 9 solid cells and 11 light cells.
                    var fill = (int)((_currentProgress / 100.0) * barSize);

                    barStr = new string('█', fill) +
                             new string('░', barSize - fill);
                    // Right-aligned to three digits plus the sign, e.g. " 45%", so the width stays
                    // 4 like the blank used for unknown progress.
                    progressStr = string.Format("{0,3}%", _currentProgress);
                }

                // Seconds with one decimal, padded to 5 characters: 12.3 s gives " 12.3s".
                var elapsedStr = string.Format("{0,5:F1}s", Math.Round(Stopwatch.ElapsedMilliseconds / 1000.0, 1));

                var barSegments = new Segment[]
                {
                    new Segment(barStr, foreground: _finished ? FinishedColor : InProgressColor),
                    new Segment(" "),
                    new Segment(progressStr, foreground: _finished ? FinishedColor : StatsColor),
                    new Segment(" "),
                    new Segment(elapsedStr, foreground : _finished ? FinishedColor : StatsColor),
                };
                // Width of the bar column: 20 + 1 + 4 + 1 + 6 = 32 characters while under 1000 s.
                var barSegmentsLength = barSegments.Sum(e => e.Text.Length);

                IEnumerable<Segment[]> JoinColumns(IEnumerable<Segment[]> col1, IEnumerable<Segment> col2)
                {
                    // Zip stops at the shorter side, which is why every column is made exactly
                    // maxRows long.
                    return col1.Zip(col2, (c1, c2) => c1.Concat(new[] { new Segment(" "), c2 }).ToArray());
                }

                // Rows per bar: the larger of the input and output counts, capped at 5.
                var maxRows = Math.Min(Math.Max(_input.Count(), _output?.Count() ?? 0), 5);
                // The bar sits on the first row; later rows get blanks of the same width so the
                // name columns stay aligned.
                var columns = new[] { barSegments }
                    .Concat(Enumerable.Range(0, maxRows - 1).Select(e => new[] { new Segment(new string(' ', barSegmentsLength)) }).ToArray());

                IEnumerable<Segment> Column(IEnumerable<string> rows, ConsoleColor color, int colWidth = 30)
                {
                    var rowArray = rows as string[] ?? rows.ToArray();
                    var rowCount = rowArray.Count();

                    // Fits each list to maxRows. Extra names are replaced by a "+N" entry on the
                    // last row, and short lists are padded with blank cells. Example: 7 inputs
                    // with maxRows 5 show 4 names and "+3".
                    if (rowCount == maxRows)
                    {
                        return rowArray.Select(e => Part(e, color, colWidth));
                    }
                    else if (rowCount > maxRows)//if we going over, replace the last one with + amount
                    {
                        return rowArray.Take(maxRows - 1).Select(e => Part(e, color, colWidth))
                                .Concat(new[] { new Segment(("+" + (rowCount - maxRows + 1)).PadRight(colWidth), foreground: ConsoleColor.DarkGreen) });
                    }
                    else //if we are closer, fill with empty columns
                    {
                        return rowArray.Select(e => Part(e, color, colWidth))
                                        .Concat((Enumerable.Range(0, (maxRows - rowCount)).Select(e => Part("", TextColor, colWidth))));
                    }
                }

                int inputWidth = 0;
                int outputWidth = 0;

                // Width left after the bar column and one space. With an output list it is split
                // in half after another separator space: a width of 120 gives 87, split into 43
                // and 43.
                var freeWidth = Console.WindowWidth - barSegmentsLength - 1;
                if (_output == null)
                {
                    inputWidth = freeWidth;
                }
                else
                {
                    inputWidth = outputWidth = (freeWidth - 1) / 2;
                }

                var rows = JoinColumns(columns, Column(_input, color: _finished ? FinishedColor : InProgressColor, colWidth: inputWidth));
                if (_output != null)
                {
                    // Output names are colored by outcome: cyan for success, red for failure.
                    rows = JoinColumns(rows, Column(_output, color: _outputState == OutputState.Success ? SuccessColor : (_outputState == OutputState.Failed ? FailedColor : TextColor), colWidth: outputWidth));
                }

                return rows.Select(e => new Line(e)).ToArray();
            }

            /// <summary>
            /// Fits text into exactly colWidth characters. Overlong text is cut with "..." while
            /// keeping what follows the last dot, so an extension stays visible.
            /// "holiday_photograph.jpeg" in width 15 becomes "holiday...jpeg" padded to 15; without
            /// a usable dot, it becomes the first colWidth − 3 characters plus "...".
            /// </summary>
            internal static Segment Part(string text, ConsoleColor color, int colWidth)
            {
                text = text ?? "";
                var length = text.Length;

                if (length > colWidth)
                {
                    var lastDot = text.LastIndexOf('.');
                    
                    if (lastDot != -1 && lastDot > 3 && colWidth >= 3 + (length - lastDot))
                        text = text.Substring(0, colWidth - (3 + (length - lastDot))) + "..." + text.Substring(lastDot + 1);
                    else
                        text = text.Substring(0, colWidth - 3) + "...";
                }

                return new Segment(text.PadRight(colWidth), foreground: color);
            }
        }

        /// <summary>
        /// One console row made of colored segments.
        /// </summary>
        internal class Line : List<Segment>
        {
            public Line(params Segment[] segments) : base(segments)
            {
            }
        }

        /// <summary>
        /// Text with optional colors; a null color keeps the console's color from before the line,
        /// which WriteLine restores after each segment.
        /// </summary>
        internal class Segment
        {
            public Segment(string text, ConsoleColor? foreground = null, ConsoleColor? background = null)
            {
                Text = text;
                Foreground = foreground;
                Background = background;
            }

            public string Text { get; set; }
            public ConsoleColor? Foreground { get; set; }
            public ConsoleColor? Background { get; set; }
        }
    }
}
