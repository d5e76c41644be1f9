/*
 * Coordinates all known scanners and the subset chosen for use, and gates the work on two flags:
 * Initialize must run before Start, and Start must run before triggers, cancels or incoming reads
 * take effect. Scanners report back through OnScannerDataReceived and OnScannerPropertyChanged.
 * These play the good-read sound, optionally rewrite the read Id, and forward to the manager's own
 * events. A shared timer loops the active sound while the manager is started and any selected
 * scanner is Ready or busier.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;


using FenriNor.Interop;
using FenriNor.Security;

using FenriNor.Scanning.Resources;


namespace FenriNor.Scanning
{
	/// <summary>
	/// Entry portal for the Scanning framework, the ScanManager is responsible for all interactions with individual scanner
	/// hardware bits and subsequent communication to the sending layer.
	/// </summary>
	public class ScanManager : IDisposable
	{
		//Constants
		protected const int ActiveSoundInterval = 2000;

		//private member fields
		private bool m_bIsInitialized;
		private bool m_bIsActive;
		/// <summary>
		/// Tracks whether the timer is scheduled, because a Timer cannot be asked. It stops
		/// UpdateActiveSoundTimer from calling Change again while the timer runs, which would
		/// restart the two-second cycle and replay the sound at once.
		/// </summary>
		private bool m_bIsTimerActive;
		private bool m_bAllowUnsafeCharacters;

		[Flags]
		public enum ScannerProviders
		{
			None = 0,
			Socket = 0x01,
			Symbol = 0x02,
			Honeywell = 0x04,
			Microvision = 0x08,
		}

		#region Object Construction
		public ScanManager() : this(ScannerProviders.Socket | ScannerProviders.Symbol | ScannerProviders.Honeywell | ScannerProviders.Microvision) { }

		/// <summary>
		/// All known scanners. m_selectedScanners holds the subset that Initialize, Uninitialize,
		/// TriggerAll, CancelAll and the sound timer act on, and SelectScanner and UnselectScanner
		/// keep it current.
		/// </summary>
		readonly List<Scanner> m_scanners = new List<Scanner>();
		readonly List<Scanner> m_selectedScanners = new List<Scanner>();

		string m_sActiveSound = "";
		string m_sGoodReadSound = "";

		readonly Timer m_activeSoundTimer;
		public ScanManager(ScannerProviders providers)
		{
            //ensure the ScanManager license has been validated before continuing
            FrameworkLicenseManager.Instance.ValidateComponentLicense();

			foreach (Scanner scanner in this.m_scanners)
			{
				scanner.DataReceived += this.OnScannerDataReceived;
				scanner.PropertyChanged += this.OnScannerPropertyChanged;
			}

			// create the timer
			m_activeSoundTimer = new Timer(this.OnPlayActiveSound, null, Timeout.Infinite, Timeout.Infinite);
		}
		#endregion

		#region Property methods
		public bool IsActive { get { return this.m_bIsActive; } }
		/// <summary>
		/// Both collection properties return a new list copied from the internal one, so callers
		/// can change the result without touching the manager's state.
		/// </summary>
		public ScannerCollection Scanners { get { return new ScannerCollection(this.m_scanners); } }
		public ScannerCollection SelectedScanners { get { return new ScannerCollection(this.m_selectedScanners); } }
		public string ActiveSound { get { return this.m_sActiveSound; } set { m_sActiveSound = value; } }
		public string GoodReadSound { get { return this.m_sGoodReadSound; } set { m_sGoodReadSound = value; } }
		public bool AllowUnsafeCharacters { get { return this.m_bAllowUnsafeCharacters; } set { this.m_bAllowUnsafeCharacters = value; } }
		#endregion

        #region Public methods
        /// <summary>
		/// Initializes all connected and selected scanners.
		/// </summary>
		public void Initialize()
		{			
			// initialize each selected scanner
			foreach (Scanner item in this.m_selectedScanners)
			{
				// If a scanner throws here, the loop stops, scanners already visited stay
				// initialized and m_bIsInitialized stays false.
				item.Initialize();
			}
			
			// set initialized flag
			this.m_bIsInitialized = true;
		}

		private void Uninitialize(bool notifyStatus)
		{
			// trying to uninitialize any scanners
			foreach (Scanner item in this.m_selectedScanners)
			{
				item.Uninitialize(notifyStatus);
			}

			// clear initialized flag
			this.m_bIsInitialized = false;
		}

		/// <summary>
		/// Uninitializes all connected scanners.
		/// </summary>
		public void Uninitialize()
		{
			Uninitialize(true);
		}

		/// <summary>
		/// Enables all connected and selected scanners.
		/// </summary>
		/// <exception cref="ApplicationException">Thrown if scan manager has not been initialized.</exception>
		public void Start()
		{
			// test if initialized
			if (this.m_bIsInitialized)
			{
				// The flag must be set before the timer check, because UpdateActiveSoundTimer only
				// starts the sound when m_bIsActive is true; a selected scanner that is already
				// Ready therefore starts the sound at once.
				this.m_bIsActive = true;
				this.UpdateActiveSoundTimer();
			}
			else
				throw new ApplicationException(Strings.ScanManagerNotInitializedException);
		}

		/// <summary>
		/// Disables all connected and selected scanners.
		/// </summary>
		public void Stop()
		{
			// clear active flag
			this.m_bIsActive = false;
			this.m_activeSoundTimer.Change(Timeout.Infinite, Timeout.Infinite);
			this.m_bIsTimerActive = false;
		}

		/// <summary>
		/// Starts a trigger event for all connected and selected scanners.
		/// </summary>
		public void TriggerAll()
		{
			// test if active
			if (this.m_bIsActive == true)
			{
				// trigger each selected scanner
				foreach (Scanner item in this.m_selectedScanners)
				{
					item.TriggerScan();
				}
			}
		}

		/// <summary>
		/// Starts a cancel event for all connected and selected scanners.
		/// </summary>
		public void CancelAll()
		{
			// test if active
			if (this.m_bIsActive == true)
			{
				// cancel each selected scanner
				foreach (Scanner item in this.m_selectedScanners)
				{
					item.Cancel();
				}
			}
		}
		#endregion

        #region Event definitions and helper methods
        private event ScanDataReceivedEventHandler m_eventScanDataReceived;
		public event ScanDataReceivedEventHandler ScannerDataReceived
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.m_eventScanDataReceived += value;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.m_eventScanDataReceived -= value;
			}
		}

		private event ScanStatusChangedEventHandler m_eventScanStatusChanged;
		public event ScanStatusChangedEventHandler ScannerStatusChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.m_eventScanStatusChanged += value;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.m_eventScanStatusChanged -= value;
			}
		}

		/// <summary>
		/// Drops reads entirely while the manager is not started; otherwise plays the good-read
		/// sound, then forwards the same sender and arguments to ScannerDataReceived subscribers.
		/// </summary>
		public void OnScannerDataReceived(object sender, ScanDataReceivedEventArgs e)
		{
			// test if active
			if (this.m_bIsActive == true)
			{
				// test good read sound and play if applicable
				if (this.m_sGoodReadSound != null && this.m_sGoodReadSound != "")
				{
                    // SND_FILENAME treats the string as a file path and SND_ASYNC returns before
                    // playback ends, so the scanner's event thread is not held up.
                    WinApi.PlaySound(m_sGoodReadSound, IntPtr.Zero, PlaySoundFlags.SND_ASYNC | PlaySoundFlags.SND_FILENAME);
				}

				// raise the event
				ScanDataReceivedEventHandler handler = this.m_eventScanDataReceived;
				if (handler != null)
				{
					// The Id is rewritten in place on the shared ScanData, so every subscriber
					// sees the converted value; when no subscriber exists the read is left
					// untouched.
					if (! this.m_bAllowUnsafeCharacters)
					{
						e.Data.Id = StringHelper.ToSafeString(e.Data.Id);
					}
					handler(sender, e);
				}
			}
		}

		public void OnScannerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// The cast assumes every sender is a Scanner; any other sender raises
			// InvalidCastException before the property name is checked.
			Scanner scanner = (Scanner)sender;

			switch (e.PropertyName)
			{
				case "Status":
					// test status for active sound timer
					this.UpdateActiveSoundTimer();

					// raise the event
					ScanStatusChangedEventHandler handler = this.m_eventScanStatusChanged;
					if (handler != null)
					{
						// The status is read from the scanner when the event is raised, so it
						// reflects the latest value, not necessarily the one that caused this
						// call.
						handler(sender, new ScanStatusChangedEventArgs(scanner.Status));
					}
					break;

				case "Selected":
					// test status for active sound timer
					this.UpdateActiveSoundTimer();
					break;
			}
		}
        #endregion

        #region Internal and protected methods
        /// <summary>
        /// Called from Scanner.Selected. If the manager is already initialized, the scanner is
        /// initialized at once to match the others. No existing-entry check is made, so selecting a
        /// scanner twice adds it twice, and UnselectScanner removes only one of those entries.
        /// </summary>
        internal void SelectScanner(Scanner scanner)
		{
			// validate scanner and manager flags
			if (scanner != null)
			{
				// initialize scanner if applicable
				if (this.m_bIsInitialized) scanner.Initialize();

				// update selected collection
					this.m_selectedScanners.Add(scanner);
			}
		}

		internal void UnselectScanner(Scanner scanner)
		{
			// validate scanner and manager flags
			if (scanner != null)
			{
				// uninitialize scanner if applicable
				if (this.m_bIsInitialized) scanner.Uninitialize(true);

				// update selected collection
					m_selectedScanners.Remove(scanner);
			}
		}

		/// <summary>
		/// Starts the timer when the manager is started and any selected scanner's Status is Ready,
		/// Busy or Scanning, and stops it when either condition fails. For example, when started
		/// with one selected scanner at Busy, the timer starts; when that scanner drops to
		/// Disconnected, its Status change stops the timer.
		/// </summary>
		protected void UpdateActiveSoundTimer()
		{
			bool isScanActive = false;

			foreach (Scanner item in this.m_selectedScanners)			//loop through the selected scanners and see if any of the selected scanners is ready or scanning right now
			{
				if (item.Status >= ScannerStatus.Ready)
				{
					isScanActive = true;
					break;
				}
			}

			// if active and scanning, then start the scanning sound
			if (this.m_bIsActive == true && isScanActive && ! this.m_bIsTimerActive)
			{
				// Due time 0 plays the sound immediately, then again every ActiveSoundInterval,
				// 2000 ms.
				m_activeSoundTimer.Change(0, ActiveSoundInterval);
				this.m_bIsTimerActive = true;
			}

			// otherwise, stop playing it
			if (this.m_bIsActive == false || !isScanActive)
			{
				if (this.m_bIsTimerActive)
				{
					m_activeSoundTimer.Change(Timeout.Infinite, Timeout.Infinite);
					this.m_bIsTimerActive = false;
				}
			}
		}

		/// <summary>
		/// Timer callback, run on a thread-pool thread; SND_NOWAIT makes PlaySound return without
		/// playing if the sound driver is busy, so that tick is skipped rather than queued.
		/// </summary>
		protected void OnPlayActiveSound(object state)
		{
			if (this.m_sActiveSound != null && this.m_sActiveSound.Length > 0)
				WinApi.PlaySound(this.m_sActiveSound, IntPtr.Zero, PlaySoundFlags.SND_ASYNC | PlaySoundFlags.SND_NOWAIT | PlaySoundFlags.SND_FILENAME);
		}

		#endregion

		#region Dispose
		private bool disposed = false;
		/// <summary>
		/// Only an explicit Dispose uninitializes the selected scanners and detaches the handlers
		/// from m_scanners; the disposed flag makes repeated calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (! this.disposed)
			{
				if (disposing)
				{
					this.Uninitialize(disposing);
					this.Stop();
					this.m_activeSoundTimer.Dispose();
					foreach (Scanner scan in this.m_scanners)
					{
						scan.DataReceived -= this.OnScannerDataReceived;
						scan.PropertyChanged -= this.OnScannerPropertyChanged;
					}
				}
				this.disposed = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~ScanManager()
		{
			Dispose(false);
		}
		#endregion
	}
}
