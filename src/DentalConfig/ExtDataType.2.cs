using System;

namespace DentalConfig
{
  /// <summary>
  /// This enum defines the type of data.
  /// </summary>
  public enum ExtDataType 
    : Int32
  {
    /// <summary>Defines an unknown file</summary>
    Unknown = 0,
    /// <summary>Defines a triangulated file, that can be read by ViewerObject</summary>
    Triangulated = 1,
    /// <summary>Defines a pointcloud with normal</summary>
    PointcloudWithNormals = 2,
    /// <summary>Defines a pointcloud without normal</summary>
    PointcloudWithoutNormals = 4,
    /// <summary>Defines a ConstructionProject</summary>
    Project = 8,
    /// <summary>Defines a construction</summary>
    Construction = 16,
    /// <summary>Defines a scene</summary>
    Scene = 32,
    /// <summary>Defines an SolverenViewer scene</summary>
    SolverenViewerScene = 64,
    /// <summary>Combination type: pointcloud with and without normals</summary>
    Pointcloud = PointcloudWithNormals 
               | PointcloudWithoutNormals,
    /// <summary>Combination type: stl,pcn,pc</summary>
    AllSupportedMeshes = Triangulated 
                       | Pointcloud
  }
}
