/*
 * Maps a BatchFile XML document for XmlSerializer: text fields, a list of input file names and a
 * list of Parameter entries, each stored under its XmlElement name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlRoot("BatchFile")]
public class BatchFile
{
    [XmlElement("descriptionField")]
    public string Description { get; set; }

    [XmlElement("desktopFileField")]
    public string DesktopFile { get; set; }

    [XmlElement("outputFileField")]
    public string OutputFile {get; set;}

    /// <summary>
    /// XmlElement on a list writes each entry as its own repeated element directly under the root,
    /// without a wrapping element.
    /// </summary>
    [XmlElement("inputFilesField")]
    public List<string> InputFiles { get; set; }

    [XmlElement("appVisibilitySetting")]
    public string AppVisibilitySetting { get; set; }

    [XmlElement("parametersField")]
    public List<Parameter> Parameters {get; set;}
}

public class Parameter
{
    [XmlElement("actionField")]
    public sbyte Action { get; set; }

    [XmlElement("itemField")]
    public int Item { get; set; }

    [XmlElement("targetField")]
    public string Target { get; set; }

    [XmlElement("numberField")]
    public sbyte Number { get; set; }

}
