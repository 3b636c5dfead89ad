/*
 * Tracks one job for display: its state, progress, files, cost, solution id and error, plus
 * commands and a cancellation source assigned from outside. Setting State to Running starts a
 * stopwatch and a chain of one-shot timer ticks that refresh RunningTime, and leaving Running
 * stops the stopwatch. The timer callback runs on a thread-pool thread, so every stopwatch access
 * goes through lock (_stopwatch).
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Input;
using CroplandWpf.MVVM;
using Valbera.Core;

namespace Valbera.UI.ViewModels
{
	public class UIJobViewModel : ViewModelBase
	{
		private Timer _updateTimer;
		private Stopwatch _stopwatch;
		private string _runningTime = "";
		private int? _progress;
		private JobStates _state;
		private ObservableCollection<UIJobFileViewModel> _inputFiles;
		private ObservableCollection<UIJobFileViewModel> _outputFiles;
		private int _creditCost;
		private string _solutionId;
		private Exception _exception;

		public UIJobViewModel()
		{
			// The timer is created without a due time, so it stays idle until _TimerReset
			// schedules it.
			_updateTimer = new Timer(_TimerHandler);
			_stopwatch = new Stopwatch();
		}

		public ICommand OnFileMenu { get; set; }

		public ICommand OnAbort { get; set; }

		public ICommand OnShowError { get; set; }

		public int Order { get; set; }

		public CancellationTokenSource CancellationTokenSource { get; set; }

		private void _TimerHandler(object state)
		{
			lock (_stopwatch)
			{
				// Shows elapsed seconds with one decimal, so 1234 ms gives 1.2s. The stopwatch is
				// never reset, so a job that returns to Running keeps counting from its earlier
				// total.
				RunningTime = (_stopwatch.ElapsedMilliseconds / 1000.0).ToString("N1") + "s";
				if (_stopwatch.IsRunning)
					_TimerReset();
			}
		}

		private void _TimerReset()
		{
			lock (_stopwatch)
			{
				if (_stopwatch.IsRunning)
				{
					// Due in 125 ms with no period, so each tick fires once. The next tick is
					// scheduled only after the handler has run, which keeps ticks from
					// overlapping.
					_updateTimer.Change(TimeSpan.FromSeconds(0.125), TimeSpan.FromMilliseconds(-1));
				}
			}
		}

		/// <summary>
		/// Called from the State setter after its notifications. A tick that is already pending
		/// when the stopwatch stops still fires once, writes the final time and does not
		/// reschedule.
		/// </summary>
		private void _StartOrStopUpdateTimer()
		{
			lock (_stopwatch)
			{
				if (!_stopwatch.IsRunning && State == JobStates.Running)
				{
					_stopwatch.Start();
					_TimerReset();
				}
				else if (_stopwatch.IsRunning && State != JobStates.Running)
					_stopwatch.Stop();
			}
		}

		public string RunningTime
		{
			get { return _runningTime; }
			set
			{
				if (value == _runningTime)
					return;

				_runningTime = value;
				OnPropertyChanged(nameof(RunningTime));
			}
		}

		public int? Progress
		{
			get => _progress;
			set
			{
				// A null value is stored as 0. This setter notifies on every set, equal or not,
				// and also notifies IsProgressZero.
				_progress = value ?? 0;
				OnPropertyChanged(nameof(Progress));
				OnPropertyChanged(nameof(IsProgressZero));
			}
		}

		public bool IsProgressZero => Progress == 0;

		public JobStates State
		{
			get => _state;
			set
			{
				if (value == _state)
					return;

				_state = value;
				OnPropertyChanged(nameof(State));
				OnPropertyChanged(nameof(IsAbortable));
				_StartOrStopUpdateTimer();
			}
		}

		public string FailedMessage { get; set; }

		public string FailedFile { get; set; }

		public Guid SessionId { get; set; }

		public ObservableCollection<UIJobFileViewModel> InputFiles
		{
			get => _inputFiles;
			set
			{
				if (_inputFiles != value)
				{
					_inputFiles = value;
					OnPropertyChanged(nameof(InputFiles));
				}
			}
		}

		public ObservableCollection<UIJobFileViewModel> OutputFiles
		{
			get => _outputFiles;
			set
			{
				if (_outputFiles != value)
				{
					_outputFiles = value;
					OnPropertyChanged(nameof(OutputFiles));
				}
			}
		}

		public bool IsAbortable => State == JobStates.Waiting || State == JobStates.Running;

		public int CreditCost
		{
			get => _creditCost;
			set
			{
				_creditCost = value;
				OnPropertyChanged(nameof(CreditCost));
			}
		}

		public string SolutionId
		{
			get => _solutionId;
			set
			{
				_solutionId = value;
				OnPropertyChanged(nameof(SolutionId));
			}
		}

		public Exception Exception
		{
			get => _exception;
			set
			{
				_exception = value;
				OnPropertyChanged(nameof(Exception));
			}
		}
	}
}
