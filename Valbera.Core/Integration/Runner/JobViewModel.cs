/*
 * Holds one job's inputs, outputs, cancellation source and reported state for the front end. The
 * runner changes State, Progress, FailedMessage and Exception. Each setter stores the value and
 * raises PropertyChanged with the property's name on the calling thread, even when the value is
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using Valbera.Core;

namespace Valbera.Integration
{
    /// <summary>
    /// One job of a run as the runner reports it; every change raises PropertyChanged.
    /// OutputFiles only grows; its change is raised after each append.
    /// </summary>
    public class JobViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Every job starts Waiting until the runner sets another state.
        /// </summary>
        private JobStates _state = JobStates.Waiting;
        /// <summary>
        /// Null until the skill first reports progress.
        /// </summary>
        private int? _progress;
        private string _failedMessage;
        private Exception _exception;
        private int _creditCost;
        private string _solutionId;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Order { get; set; }
        public List<FileInput> InputFiles { get; set; } = new List<FileInput>();
        public List<FileInput> OutputFiles { get; } = new List<FileInput>();
        /// <summary>
        /// Can be replaced until the job runs; the runner reads its token once, at the start of the
        /// job.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; set; } = new CancellationTokenSource();
        public Guid SessionId { get; set; }

        public JobStates State { get => _state; set => Set(ref _state, value); }
        public int? Progress { get => _progress; set => Set(ref _progress, value); }
        public string FailedMessage { get => _failedMessage; set => Set(ref _failedMessage, value); }
        public Exception Exception { get => _exception; set => Set(ref _exception, value); }
        public int CreditCost { get => _creditCost; set => Set(ref _creditCost, value); }
        public string SolutionId { get => _solutionId; set => Set(ref _solutionId, value); }

        public void AddOutputFile(FileInput file)
        {
            OutputFiles.Add(file);
            OnPropertyChanged(nameof(OutputFiles));
        }

        /// <summary>
        /// CallerMemberName supplies the name of the property whose setter calls it.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            OnPropertyChanged(name);
        }

        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
