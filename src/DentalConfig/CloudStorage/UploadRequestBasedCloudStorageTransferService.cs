/*
 * Turns an upload request into an XML request file in a set folder instead of transferring the
 * data itself. RequestUpload checks the request, stamps the provider name and attaches the files
 * that the collector has gathered for the project. It then writes the XML file with a sortable UTC
 * timestamp in its name. Subclasses can override which orders are eligible and how order ids are
 * shown.
 */
using DentalConfig.Lookup;
using DentalConfig.Utils;
using DentalConfig.Utils.FileUtils;
using System;
using System.IO;

namespace DentalConfig.CloudStorage
{
	[System.Diagnostics.DebuggerDisplay("ProviderName={ProviderName}")]
	public class UploadRequestBasedCloudStorageTransferService : ICloudStorageTransferService
	{
		protected readonly ICloudStorageUploadRequestFileCollector FileSelector;

		protected const string UploadRequestFileExtension = ".cloudStorageUploadRequest";

		public UploadRequestBasedCloudStorageTransferService(ICloudStorageUploadRequestFileCollector fileSelector, string providerName, string uploadRequestRootDirectory)
		{
			FileSelector = fileSelector;
			ProviderName = providerName;
			// Variables in the root path are expanded once here, so later changes to the
			// environment do not affect it.
			UploadRequestRootDirectory = VariableSubstitutor.Environment.Replace(uploadRequestRootDirectory);
		}

		protected string UploadRequestRootDirectory { get; }

		public string ProviderName { get; }

		public virtual bool IsOrderEligibleForUpload(string importedOrderId) => true;

		/// <summary>
		/// Uses the project file name without extension, for example "C:\P\Case12.proj" gives
		/// "Case12".
		/// </summary>
		public virtual string GetDisplayOrderId(string projectPath, string importedOrderId) => Path.GetFileNameWithoutExtension(projectPath);

		public OpResult RequestUpload(CloudStorageUploadRequest transferRequest)
		{
			try
			{
				if (!RequestContainsRequiredInformation(transferRequest))
					return OpResult.FromError("Upload request is missing required information.");

				transferRequest.ProviderName = ProviderName;
				// Takes over the collector's pending list for this project and replaces any files
				// the caller had set.
				transferRequest.Files = [.. FileSelector.SelectFilesForProject(transferRequest.ProjectName)];

				// The UTC timestamp keeps file names from the same project apart and lets them
				// sort by time.
				string outputFileName = $"{transferRequest.ProjectName}-{SortableDateFileNameHelper.GetDateAsSortableString(DateTime.UtcNow)}{UploadRequestFileExtension}";
				if (!Directory.Exists(UploadRequestRootDirectory))
				{
					Directory.CreateDirectory(UploadRequestRootDirectory);
				}

				return XmlHelper.SerializeToXml(Path.Join(UploadRequestRootDirectory, outputFileName), transferRequest);
			}
			catch (Exception e)
			{
				// Any exception, including directory or write failures, comes back as a failed
				// OpResult instead of being thrown.
				return OpResult.FromError(e);
			}
		}

		private static bool RequestContainsRequiredInformation(CloudStorageUploadRequest transferRequest)
		{
			// A null request, a blank project name or a blank project directory fails the check.
			// ProjectGuid is not checked.
			return transferRequest != null && !string.IsNullOrWhiteSpace(transferRequest.ProjectName) && !string.IsNullOrWhiteSpace(transferRequest.ProjectDirectory);
		}
	}
}
