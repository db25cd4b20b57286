/*
 * Holds the bindable state of a long-running run: an ApplyingState, an integer progress, a
 * message, and the CancellationTokenSource whose token is handed to the work. Each setter stores
 * its value and then calls Changed. The explicit IViewModel.OnPropertyChanged member passes
 * notifications on to PropertyChanged. A dialog binds to this object and cancels the work through
 * its source.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Pririren.Client;

namespace Pririren.Catapult.Actions.Applying
{
    public class ApplyingVM : IViewModel
    {

        #region variables
        private ApplyingState _state;
        private int _progress;
        private string _message;
        private CancellationTokenSource _cancellationSource;
        #endregion variables

        #region events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion events
        #region properties
        public ApplyingState State
        {
            get => _state;
            set
            {
                _state = value;
                this.Changed();
            }
        }

        public int Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                this.Changed();
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                this.Changed();
            }
        }

        /// <summary>
        /// A CancellationTokenSource cannot be reset once cancelled, so a run started after a
        /// cancel needs a new source assigned here.
        /// </summary>
        public CancellationTokenSource CancellationSource
        {
            get => _cancellationSource;
            set
            {
                _cancellationSource = value;
                this.Changed();
            }
        }
        #endregion properties

        #region constructor
        /// <summary>
        /// Starts in Ready with a fresh, uncancelled source.
        /// </summary>
        public ApplyingVM()
        {
            _state = ApplyingState.Ready;
            _cancellationSource = new CancellationTokenSource();
        }
        #endregion constructor

        #region methods
        /// <summary>
        /// Forwards the given sender and args unchanged; nothing happens when no handler is
        /// attached.
        /// </summary>
        void IViewModel.OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(sender, args);
        }
        #endregion methods
    }

    public enum ApplyingState
    {
        Canceled = -1,
        Ready,
        Applying,
        Done,
        Error = 99
    }
}
