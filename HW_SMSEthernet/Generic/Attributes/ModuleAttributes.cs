using System;

namespace SmartFrame.Generic.Attributes
{
    /// <summary>
    /// Name of a module class in another language: the resource type holds the name, comment
    /// gives the texts per language ("en|...|de|...").
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class NameTranslationAttribute : Attribute
    {
        public NameTranslationAttribute(string name, Type resourceType)
        {
            Name = name;
            ResourceType = resourceType;
        }

        public string Name { get; private set; }

        public Type ResourceType { get; private set; }

        public string comment { get; set; }

        public string lang { get; set; }
    }

    /// <summary>
    /// Author of a module class and how to reach them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AuthorAttribute : Attribute
    {
        public AuthorAttribute(string name, string mail, string phone)
        {
            Name = name;
            Mail = mail;
            Phone = phone;
        }

        public string Name { get; private set; }

        public string Mail { get; private set; }

        public string Phone { get; private set; }
    }

    /// <summary>
    /// File name of the icon a module class shows.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleIconAttribute : Attribute
    {
        public ModuleIconAttribute(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }

    /// <summary>
    /// A desktop holds at most one module of the class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleSingleInstanceAttribute : Attribute
    {
    }

    /// <summary>
    /// Name of a module class in the unit management.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class UMRNameAttribute : Attribute
    {
        public UMRNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// A data output pin of a module class and the type it sends.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DataInterfaceDataSourceAttribute : Attribute
    {
        public DataInterfaceDataSourceAttribute(Type dataType)
        {
            DataType = dataType;
        }

        public Type DataType { get; private set; }
    }

    /// <summary>
    /// A command output pin of a module class and the type it sends.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DataInterfaceCommandSourceAttribute : DataInterfaceDataSourceAttribute
    {
        public DataInterfaceCommandSourceAttribute(Type dataType) : base(dataType)
        {
        }
    }

    /// <summary>
    /// A data input pin of a module class: the type it takes, its sync type and how many sources
    /// may feed it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DataInterfaceDataSinkAttribute : Attribute
    {
        public DataInterfaceDataSinkAttribute(Type dataType, App.Module.SyncType syncType, int maxNrDataSources)
        {
            DataType = dataType;
            SyncType = syncType;
            MaxNrDataSources = maxNrDataSources;
        }

        public Type DataType { get; private set; }

        public App.Module.SyncType SyncType { get; private set; }

        public int MaxNrDataSources { get; private set; }
    }

    /// <summary>
    /// A command input pin of a module class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DataInterfaceCommandSinkAttribute : DataInterfaceDataSinkAttribute
    {
        public DataInterfaceCommandSinkAttribute(Type dataType, App.Module.SyncType syncType, int maxNrDataSources)
            : base(dataType, syncType, maxNrDataSources)
        {
        }
    }
}
