/*
 * Defines the shared project identity for cloud storage transfers, plus one request type each for
 * download, upload and initialization. Each subclass is marked for inclusion in XML serialization
 * of the base type.
 */
using System;
using System.Collections.Generic;
using welnodor;

namespace DentalConfig.CloudStorage;

public abstract class CloudStorageTransferRequest
{
    public string ProviderName { get; set; }

    public string ProjectName { get; set; }

    public string ProjectDirectory { get; set; }

    public string ProjectGuid { get; set; }

    public Guid RequestUuid { get; set; }
}

[GenerateXmlSerializerInclude]
public class CloudStorageDownloadRequest : CloudStorageTransferRequest
{
    [Obsolete("Use 'ResolveConflicts' instead.")]
    public bool IsInitialTransfer { get; set; }

    /// <summary>
    /// Takes the place of IsInitialTransfer, which is kept only so existing request files still
    /// deserialize.
    /// </summary>
    public ConflictResolutionStrategy ResolveConflicts { get; set; }
}

[GenerateXmlSerializerInclude]
public class CloudStorageUploadRequest : CloudStorageTransferRequest
{
    [System.Xml.Serialization.XmlArray("Files")]
    [System.Xml.Serialization.XmlArrayItem("File")]
    public List<string> Files = [];
}

[GenerateXmlSerializerInclude]
public class CloudStorageInitializeRequest : CloudStorageTransferRequest
{
    public DateTime CreatedAtUtc { get; set; }
}
