// Stand-in for the host designer's plug-in API (shared plug-in types), which no package registry
// serves. It holds only what the plug-in calls, plus one plain cell reference that does the host's part.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Forguncy.Plugin
{
    /// <summary>
    /// The pack URI of the image that the host shows beside the command's name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class IconAttribute : Attribute
    {
        public IconAttribute(string path)
        {
            this.Path = path;
        }

        public string Path { get; private set; }
    }

    /// <summary>
    /// A formula's reference to a cell.
    /// </summary>
    public interface IFormulaReferObject
    {
        string PageName { get; }
    }

    /// <summary>
    /// A cell on a page, as the host hands it to the plug-in.
    /// </summary>
    public class CellReference : IFormulaReferObject
    {
        public CellReference(string pageName, string cellName)
        {
            this.PageName = pageName;
            this.CellName = cellName;
        }

        public string PageName { get; private set; }

        public string CellName { get; private set; }

        public override string ToString()
        {
            return this.PageName + "!" + this.CellName;
        }
    }

    public interface IReferenceFormula
    {
        IEnumerable<LocatedObject<object>> GetFormulaReferObjects(LocationIndicator location);
    }

    public interface IPropertySearchable
    {
        IEnumerable<FindResultItem> EnumSearchableProperty(LocationIndicator location);
    }

    public class LocatedObject<T>
    {
        public LocatedObject(T obj, LocationIndicator location)
        {
            this.Object = obj;
            this.Location = location;
        }

        public T Object { get; private set; }

        public LocationIndicator Location { get; private set; }
    }

    public class FindResultItem
    {
        public LocationIndicator Location { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// Where an object stands in the project, as a path of names.
    /// </summary>
    public class LocationIndicator
    {
        private readonly string[] _path;

        public LocationIndicator(params string[] path)
        {
            this._path = path;
        }

        public LocationIndicator AppendProperty(string propertyName)
        {
            return new LocationIndicator(this._path.Concat(new[] { propertyName }).ToArray());
        }

        public override string ToString()
        {
            return string.Join(" > ", this._path);
        }
    }

    public static class PluginUtilities
    {
        /// <summary>
        /// A new instance of the object's type with the same public property values.
        /// </summary>
        public static object CommonClone(object obj)
        {
            var clone = Activator.CreateInstance(obj.GetType());
            foreach (var property in obj.GetType().GetProperties().Where(p => p.CanRead && p.CanWrite))
            {
                property.SetValue(clone, property.GetValue(obj));
            }
            return clone;
        }
    }
}
