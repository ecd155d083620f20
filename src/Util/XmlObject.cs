// Written from its callers: the project's XmlObject, which the first commit uses but
// does not hold. A base for classes kept as DataContract XML files (WaveFormData, the client
// permission files in ActionSources).
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace PelreLia.Util
{
    [DataContract]
    public abstract class XmlObject
    {
        /// <summary>
        /// Null when the file is missing or cannot be read as a T.
        /// </summary>
        protected static T Read<T>(FileRef file) where T : XmlObject
        {
            if (file == null || !System.IO.File.Exists(file.FullName))
            {
                return null;
            }
            try
            {
                using (var stream = System.IO.File.OpenRead(file.FullName))
                {
                    return (T) new DataContractSerializer(typeof(T)).ReadObject(stream);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn($"XML: Could not read {file.FullName}", ex);
                return null;
            }
        }

        /// <summary>
        /// Writes this object as its runtime type.
        /// </summary>
        protected void Save(FileRef file)
        {
            Save(file, GetType());
        }

        protected void Save<T>(FileRef file) where T : XmlObject
        {
            Save(file, typeof(T));
        }

        /// <summary>
        /// A failed write is logged, not thrown: callers save from setters and render threads.
        /// </summary>
        private void Save(FileRef file, Type type)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file.FullName));
                using (var writer = XmlWriter.Create(file.FullName, new XmlWriterSettings { Indent = true }))
                {
                    new DataContractSerializer(type).WriteObject(writer, this);
                }
                file.Refresh();
            }
            catch (Exception ex)
            {
                Logger.Error($"XML: Could not save {file.FullName}", ex);
            }
        }
    }
}
