/*
 * Defines the XML shape of a project file as public fields mapped by XmlSerializer. Each array
 * becomes repeated sibling elements with no wrapper. Meshes and DICOM sets carry an Id, while
 * viewer and DICOM objects name theirs by a string attribute that the serializer does not resolve.
 * Labels can attach to the project, viewer objects, DICOM objects and point lists.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace DentalConfig
{
  [Serializable]
  [XmlRoot("Project", Namespace = "http://welnodor.com/AlgoDevTool/ProjectFile")]
  public class DevToolProject
  {
    /// <summary>
    /// When no Label elements are present, the serializer leaves this field null instead of an
    /// empty array.
    /// </summary>
    [XmlElement("Label")]
    public Label[] Labels;

    [XmlElement("Mesh")]
    public Mesh[] Meshes;

    [XmlElement("ViewerObject")]
    public ViewerObject[] ViewerObjects;

    [XmlElement("DicomInfo")]
    public DicomInfo[] DicomInfos;

    [XmlElement("DicomObject")]
    public DicomObject[] DicomObjects;

    [XmlElement("PointList")]
    public PointList[] PointLists;

    public class Mesh
    {
      [XmlAttribute] public string Filename;
      [XmlAttribute] public string Id;
    }

    public class ViewerObject
    {
      [XmlAttribute] public string Mesh;
      /// <summary>
      /// The material is read from the separate color namespace, not from the project namespace.
      /// </summary>
      [XmlElement(Namespace = @"http://welnodor.com/config/color")] public ColorDefinition Material;
      [XmlElement("Label")] public Label[] Labels;
      /// <summary>
      /// The serializer omits the attribute when it equals DefaultValue; the initializer makes a
      /// missing attribute read back as true.
      /// </summary>
      [DefaultValue(true)][XmlAttribute] public bool Visible = true;
    }

    public class DicomInfo
    {
      [XmlAttribute] public string Fileset;
      [XmlAttribute] public string Id;
    }

    public class DicomObject
    {
      [XmlAttribute] public string DicomInfo;
      [XmlAttribute] public string SeriesUID;
      /// <summary>
      /// Thresholds of 0 are not written. IsoOuterOpacity is written only when it differs from 1,
      /// and an absent attribute reads as 1.
      /// </summary>
      [DefaultValue(0f)][XmlAttribute] public float IsoInnerThreshold;
      [DefaultValue(0f)][XmlAttribute] public float IsoOuterThreshold;
      [XmlElement("Label")] public Label[] Labels;
      [DefaultValue(true)][XmlAttribute] public bool Visible = true;
      [DefaultValue(1f)][XmlAttribute] public float IsoOuterOpacity = 1;
    }

    public class Point
    {
      [XmlAttribute] public double X;
      [XmlAttribute] public double Y;
      [XmlAttribute] public double Z;
    }

    public class PointList
    {
      [XmlElement("Point")]
      public Point[] Points;

      [XmlElement("Label")]
      public Label[] Labels;
    }

    public class Label
    {
      [XmlAttribute] public string Type;
      /// <summary>
      /// The element text becomes Content and Type is an attribute, as in &lt;Label
      /// Type="a"&gt;text&lt;/Label&gt;.
      /// </summary>
      [XmlText] public string Content;
    }
  }
}
