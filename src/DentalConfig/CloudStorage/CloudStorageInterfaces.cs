/*
 * Cloud storage contracts. A manager is initialized and then picks a transfer service for an
 * imported order ID. That service checks eligibility, requests uploads with an OpResult result,
 * and maps a project path and order ID to a display ID. A collector adds and selects files per
 * project name.
 */
using System.Collections.Generic;

namespace DentalConfig.CloudStorage {
    public enum ConflictResolutionStrategy {
        AskUser=0,
        EnforceLocal=1,
        EnforceDownload=2
    }

    public interface ICloudStorageManager {
        void Initialize();
        ICloudStorageTransferService ChooseTransferService(string importedOrderId);
    }

    public interface ICloudStorageTransferService {
        string ProviderName { get; }
        bool IsOrderEligibleForUpload(string importedOrderId);
        OpResult RequestUpload(CloudStorageUploadRequest uploadRequest);
        string GetDisplayOrderId(string projectPath, string importedOrderId);
    }

    public interface ICloudStorageUploadRequestFileCollector {
        void AddFilesToProject(string projectName, IEnumerable<string> files);
        IEnumerable<string> SelectFilesForProject(string projectName);
    }
}
