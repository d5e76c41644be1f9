/*
 * Maps a command identifier to a fresh synchronization command object, so callers pick a command
 * by enum value and run it through the ISynchronizationCommand interface. Each call creates a new
 * instance, so per-request fields such as the audit date or item node held by the upload commands
 * are never shared between calls.
 */
using System;

using ValmeVel.Barcode.Synchronization.Command;

namespace ValmeVel.Barcode.Synchronization.Command
{
	public static class SyncCommandFactory
	{
		#region members

		/// <summary>
		/// Values are numbered explicitly, so an integer cast to Commands always selects the same
		/// command. Renumbering a member changes which command that integer picks, while the switch
		/// in GetCommand matches by member and is unaffected.
		/// </summary>
		public enum Commands
		{
			GetProfileList = 0,
			CheckDeviceMemory = 1,
			UploadResources = 2,
			UploadLocationAudit = 3,
			UploadRFIDAudit = 4,
			UploadUnknownBarcodes = 5,
			UploadComplete = 6,
			SetResourceManifest = 7,
			GetResourceDeltaManifest = 8,
			GetResourceManifest = 9,
            GetFolders = 10,
            GetResourceTypes = 11,
            GetResources = 12,
            GetPermissions = 13,
            GetProcurementLineItems = 14,
            GetProcurementManifest = 15,
            GetTemplateManifest = 16,
            GetTemplates = 17
        }

		#endregion

		#region methods

		/// <summary>
		/// Every one of the 18 members has a case, so the default branch is reached only for an
		/// integer outside 0 to 17 cast to Commands, for example (Commands)18. It throws
		/// NotImplementedException naming that value.
		/// </summary>
		public static ISynchronizationCommand GetCommand(Commands command)
		{
			switch (command)
			{
				case Commands.GetResourceManifest:
					return new GetResourceManifest();
				case Commands.GetResourceDeltaManifest:
					return new GetResourceDeltaManifest();
                case Commands.GetProfileList:
                    return new GetProfileList();
                case Commands.GetResources:
                    return new GetResources();
                case Commands.GetResourceTypes:
                    return new GetResourceTypes();
                case Commands.GetFolders:
                    return new GetFolders();
                case Commands.SetResourceManifest:
                    return new SetResourceManifest();
                case Commands.UploadLocationAudit:
                    return new UploadLocationAudit();
                case Commands.UploadResources:
                    return new UploadResources();
                case Commands.CheckDeviceMemory:
                    return new CheckDeviceMemory();
                case Commands.UploadComplete:
                    return new UploadComplete();
                case Commands.UploadUnknownBarcodes:
                    return new UploadUnknownBarcodes();
                case Commands.UploadRFIDAudit:
                    return new UploadRFIDAudit();
                case Commands.GetProcurementManifest:
                    return new GetProcurementManifest();
                case Commands.GetTemplateManifest:
                    return new GetTemplateManifest();
                case Commands.GetPermissions:
                    return new GetPermissions();
                case Commands.GetProcurementLineItems:
                    return new GetProcurementLineItems();
                case Commands.GetTemplates:
                    return new GetTemplates();
                default:
					throw new System.NotImplementedException(String.Format("The command type {0} is not implemented!", command));
			}
		}

		#endregion
	}
}
