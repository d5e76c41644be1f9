/*
 * Decides, for one device's licence request, the status to store for the device, the reply to send
 * it and how its database row should change. The constructor takes the status already on record,
 * the device's trial mode, a licence checker and the device id. GetOutputState first fills two
 * nullable flags through SetLicenseAvailableFlags, then looks the combination up in a fixed table
 * of branches. The checker is consulted only for NoTrial devices, so for FreeTrial both flags stay
 * null. Each GetOutputState call runs the check again.
 */
using System;
using ValmeVel.Common;


namespace ValmeVel.BLL
{
	public class LicenseRequestStateMachine
	{
		/// <summary>
		/// Status already recorded for the device; it selects the outer branch of GetOutputState,
		/// and any value other than None, FreeTrial, Unlicensed or Licensed makes that method
		/// throw.
		/// </summary>
		private readonly DeviceLicenseStatus _serverInitialStatus; 
		private readonly DeviceTrialMode _deviceTrialMode;
		private readonly ICheckServerLicenseAvailableForDevice _licenseChecker;
		private readonly String _deviceId;
		/// <summary>
		/// Null means not checked, which is the case for FreeTrial devices; for NoTrial, false
		/// means the checker reported NoLicenseFileFound.
		/// </summary>
		private Boolean? _isLicenseFileAvailable;
		/// <summary>
		/// Stays null unless the checker found a licence file: true for LicenseAvailable, false for
		/// any other result except NoLicenseFileFound.
		/// </summary>
		private Boolean? _isLicenseAvailable;

		/// <summary>
		/// Across GetOutputState, Add is chosen whenever no status was recorded, Update when the
		/// saved status differs from the recorded one, and LastAccessed when it stays the same.
		/// </summary>
		public enum DeviceRowChangeType
		{
			Add,
			Update,
			LastAccessed,
		}

		/// <summary>
		/// Result of one GetOutputState call; its fields keep their default values if no branch
		/// assigns them.
		/// </summary>
		public class NewLicensingStatus
		{
			public DeviceLicenseStatus SavedDeviceState;
			public ServerResponseValue ResponseToDevice;
			public DeviceRowChangeType DeviceRowChange;
		}

		public LicenseRequestStateMachine(
			DeviceLicenseStatus serverInitialStatus,
			DeviceTrialMode deviceTrialMode,
			ICheckServerLicenseAvailableForDevice licenseChecker,
			string deviceId)
		{
			_serverInitialStatus = serverInitialStatus;
			_deviceTrialMode = deviceTrialMode;
			_licenseChecker = licenseChecker;
			_deviceId = deviceId;
		}

		/// <summary>
		/// Within each outer branch the four inner tests are mutually exclusive, so the first match
		/// decides. For example, Unlicensed on record, NoTrial, and a checker result of
		/// LicenseAvailable set both flags true and land on the last Unlicensed case: saved
		/// Licensed, reply OkLicensed, row Update.
		/// </summary>
		public NewLicensingStatus GetOutputState()
		{
			// Must run before the tests below, which read the flags it sets.
			SetLicenseAvailableFlags();
			var result = new NewLicensingStatus();

			// A device with no record is added in all four cases, whatever the outcome of the
			// check.
			if (_serverInitialStatus == DeviceLicenseStatus.None)
			{
				if (_deviceTrialMode == DeviceTrialMode.FreeTrial && !_isLicenseFileAvailable.HasValue && !_isLicenseAvailable.HasValue)
				{
					result.SavedDeviceState = DeviceLicenseStatus.FreeTrial;
					result.ResponseToDevice = ServerResponseValue.Unlicensed;
					result.DeviceRowChange = DeviceRowChangeType.Add;
					return result;   
				}

				if (_deviceTrialMode == DeviceTrialMode.NoTrial && _isLicenseFileAvailable.HasValue && !_isLicenseFileAvailable.Value && !_isLicenseAvailable.HasValue)
				{
					result.SavedDeviceState = DeviceLicenseStatus.Unlicensed;
					result.ResponseToDevice = ServerResponseValue.NoLicenseFiles;
					result.DeviceRowChange = DeviceRowChangeType.Add;
					return result;   
				}

				if (_deviceTrialMode == DeviceTrialMode.NoTrial && _isLicenseFileAvailable.HasValue && _isLicenseFileAvailable.Value && _isLicenseAvailable.HasValue && !_isLicenseAvailable.Value)
				{
					result.SavedDeviceState = DeviceLicenseStatus.Unlicensed;
					result.ResponseToDevice = ServerResponseValue.Unlicensed;
					result.DeviceRowChange = DeviceRowChangeType.Add;
					return result;   
				}

				if (_deviceTrialMode == DeviceTrialMode.NoTrial && _isLicenseFileAvailable.HasValue && _isLicenseFileAvailable.Value && _isLicenseAvailable.HasValue && _isLicenseAvailable.Value)
				{
					result.SavedDeviceState = DeviceLicenseStatus.Licensed;
					result.ResponseToDevice = ServerResponseValue.OkLicensed;
					result.DeviceRowChange = DeviceRowChangeType.Add;
					return result;   
				}
			}
			else if (_serverInitialStatus == DeviceLicenseStatus.FreeTrial)
			{
				// A trial device that stays in trial only has its last access touched; switching
				// to NoTrial replaces its status with the outcome of the licence check.
				if (_deviceTrialMode == DeviceTrialMode.FreeTrial && !_isLicenseFileAvailable.HasValue && !_isLicenseAvailable.HasValue)
				{
					result.SavedDeviceState = DeviceLicenseStatus.FreeTrial;
					result.ResponseToDevice = ServerResponseValue.Unlicensed;
					result.DeviceRowChange = DeviceRowChangeType.LastAccessed;
					return result;   
				}

				if (_deviceTrialMode == DeviceTrialMode.NoTrial && _isLicenseFileAvailable.HasValue && !_isLicenseFileAvailable.Value && !_isLicenseAvailable.HasValue)
				{
					result.SavedDeviceState = DeviceLicenseStatus.Unlicensed;
					result.ResponseToDevice = ServerResponseValue.NoLicenseFiles;
					result.DeviceRowChange = DeviceRowChangeType.Update;
					return result;   
				}

				if (_deviceTrialMode == DeviceTrialMode.NoTrial && _isLicenseFileAvailable.HasValue && _isLicenseFileAvailable.Value && _isLicenseAvailable.HasValue && !_isLicenseAvailable.Value)
				{
					result.SavedDeviceState = DeviceLicenseStatus.Unlicensed;
					result.ResponseToDevice = ServerResponseValue.Unlicensed;
					result.DeviceRowChange = DeviceRowChangeType.Update;
					return result;   
				}

				if (_deviceTrialMode == DeviceTrialMode.NoTrial && _isLicenseFileAvailable.HasValue && _isLicenseFileAvailable.Value && _isLicenseAvailable.HasValue && _isLicenseAvailable.Value)
				{
					result.SavedDeviceState = DeviceLicenseStatus.Licensed;
					result.ResponseToDevice = ServerResponseValue.OkLicensed;
					result.DeviceRowChange = DeviceRowChangeType.Update;
					return result;   
				}
			}
            else if (_serverInitialStatus == DeviceLicenseStatus.Unlicensed)
            {
				// An unlicensed device switching to trial is saved as FreeTrial, yet the reply is
				// still Unlicensed, as for every FreeTrial-mode request unless the device is
				// already Licensed.
				if (_deviceTrialMode == DeviceTrialMode.FreeTrial && !_isLicenseFileAvailable.HasValue && !_isLicenseAvailable.HasValue)
				{
					result.SavedDeviceState = DeviceLicenseStatus.FreeTrial;
					result.ResponseToDevice = ServerResponseValue.Unlicensed;
					result.DeviceRowChange = DeviceRowChangeType.Update;
					return result;   
				}

				if (_deviceTrialMode == DeviceTrialMode.NoTrial && _isLicenseFileAvailable.HasValue && !_isLicenseFileAvailable.Value && !_isLicenseAvailable.HasValue)
				{
					result.SavedDeviceState = DeviceLicenseStatus.Unlicensed;
					result.ResponseToDevice = ServerResponseValue.NoLicenseFiles;
					result.DeviceRowChange = DeviceRowChangeType.LastAccessed;
					return result;   
				}

				if (_deviceTrialMode == DeviceTrialMode.NoTrial && _isLicenseFileAvailable.HasValue && _isLicenseFileAvailable.Value && _isLicenseAvailable.HasValue && !_isLicenseAvailable.Value)
				{
					result.SavedDeviceState = DeviceLicenseStatus.Unlicensed;
					result.ResponseToDevice = ServerResponseValue.Unlicensed;
					result.DeviceRowChange = DeviceRowChangeType.LastAccessed;
					return result;   
				}

				if (_deviceTrialMode == DeviceTrialMode.NoTrial && _isLicenseFileAvailable.HasValue && _isLicenseFileAvailable.Value && _isLicenseAvailable.HasValue && _isLicenseAvailable.Value)
				{
					result.SavedDeviceState = DeviceLicenseStatus.Licensed;
					result.ResponseToDevice = ServerResponseValue.OkLicensed;
					result.DeviceRowChange = DeviceRowChangeType.Update;
					return result;   
				}
            }
			else if (_serverInitialStatus == DeviceLicenseStatus.Licensed)
			{
				// Once Licensed, the saved status stays Licensed in all four cases and the row
				// only gets LastAccessed; only the reply follows the current check, so a missing
				// licence file yields NoLicenseFiles without changing the record.
				if (_deviceTrialMode == DeviceTrialMode.FreeTrial && !_isLicenseFileAvailable.HasValue && !_isLicenseAvailable.HasValue)
				{
					result.SavedDeviceState = DeviceLicenseStatus.Licensed;
					result.ResponseToDevice = ServerResponseValue.OkLicensed;
					result.DeviceRowChange = DeviceRowChangeType.LastAccessed;
					return result;   
				}

				if (_deviceTrialMode == DeviceTrialMode.NoTrial && _isLicenseFileAvailable.HasValue && !_isLicenseFileAvailable.Value && !_isLicenseAvailable.HasValue)
				{
					result.SavedDeviceState = DeviceLicenseStatus.Licensed;
					result.ResponseToDevice = ServerResponseValue.NoLicenseFiles;
					result.DeviceRowChange = DeviceRowChangeType.LastAccessed;
					return result;   
				}

				if (_deviceTrialMode == DeviceTrialMode.NoTrial && _isLicenseFileAvailable.HasValue && _isLicenseFileAvailable.Value && _isLicenseAvailable.HasValue && !_isLicenseAvailable.Value)
				{
					result.SavedDeviceState = DeviceLicenseStatus.Licensed;
					result.ResponseToDevice = ServerResponseValue.Unlicensed;
					result.DeviceRowChange = DeviceRowChangeType.LastAccessed;
					return result;   
				}

				if (_deviceTrialMode == DeviceTrialMode.NoTrial && _isLicenseFileAvailable.HasValue && _isLicenseFileAvailable.Value && _isLicenseAvailable.HasValue && _isLicenseAvailable.Value)
				{
					result.SavedDeviceState = DeviceLicenseStatus.Licensed;
					result.ResponseToDevice = ServerResponseValue.OkLicensed;
					result.DeviceRowChange = DeviceRowChangeType.LastAccessed;
					return result;   
				}
			}
			else
			{
				// Reached only for a recorded status other than the four handled above; the
				// message carries every input and both flags.
				throw new ApplicationException(String.Format("Unexpected input state: _serverInitialStatus {0}, _deviceTrialMode {1}, deviceId {2}, isLicenseFileAvailable {3} isLicenseAvailable {4}",
					_serverInitialStatus, _deviceTrialMode, _deviceId, _isLicenseFileAvailable, _isLicenseAvailable));
			}

			// Reached when the trial mode is neither FreeTrial nor NoTrial, or the flags fit none
			// of the four cases.
			return result;
		}

		/// <summary>
		/// Maps the checker's result onto the two flags; any result other than LicenseAvailable or
		/// NoLicenseFileFound is treated as a file present but no licence free.
		/// </summary>
		private void SetLicenseAvailableFlags()
		{
			if (_deviceTrialMode == DeviceTrialMode.NoTrial)
			{
				DeviceLicenseCheckResult isServerLicenseAvailableForDevice = _licenseChecker.IsServerLicenseAvailableForDevice(_deviceId);

				if (isServerLicenseAvailableForDevice == DeviceLicenseCheckResult.LicenseAvailable)
				{
					_isLicenseFileAvailable = true;
					_isLicenseAvailable = true;
				}
				else if (isServerLicenseAvailableForDevice == DeviceLicenseCheckResult.NoLicenseFileFound)
				{
					_isLicenseFileAvailable = false;
				}
				else 
				{
					_isLicenseFileAvailable = true;
					_isLicenseAvailable = false;
				}
			}
		}
	}
}
