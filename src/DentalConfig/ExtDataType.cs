/*
 * Bit values for mesh and scene data kinds; Pointcloud is 2|4 = 6, and AllSupportedMeshes is 1|2|4
 * = 7.
 */
namespace DentalConfig{
    public enum ExtDataType{
        Unknown=0,
        Triangulated=1,
        PointcloudWithNormals=2,
        PointcloudWithoutNormals=4,
        Project=8,
        Construction=16,
        Scene=32,
        SolverenViewerScene=64,
        Pointcloud = PointcloudWithNormals | PointcloudWithoutNormals,
        AllSupportedMeshes = Triangulated | PointcloudWithNormals | PointcloudWithoutNormals

    }
}
