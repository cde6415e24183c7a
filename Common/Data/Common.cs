/*
 * Holds a client's record, a journal note's edit state, the process-wide database handle with its
 * module filter, and a reflection copier used for cloning. ClientData.Clone makes an empty
 * ClientData and passes it to the Clone extension, which walks the source's public instance
 * properties and copies each one onto the target property of the same name. Any assignment to
 * JournalData.TextData sets HasNewData and IsModified, and both stay set until something assigns
 * them false. DatabaseManager's static properties are one slot shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;

namespace Common.Data.Common
{
    public class ClientData : IClientData
    {
        public Guid Guid { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public Gender Gender { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string SSN { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string ZipCode { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public int CountryId { get; set; }
        public string Number { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool IsActive { get; set; }
        public string HomePhone { get; set; }
        public string MobilePhone { get; set; }
        public string Email { get; set; }
        public string Physician { get; set; }
        public int? ClientId { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// Every property here is a string, enum, Guid, number or date, so the copy shares nothing
        /// mutable with this object and changing it leaves this one unchanged.
        /// </summary>
        public IClientData Clone()
        {
            return this.Clone(new ClientData());
        }
    }

    /// <summary>
    /// A journal note's text and state; setting the text marks it new and modified.
    /// </summary>
    public class JournalData
    {
        /// <summary>
        /// Holds the local time at construction until CreateDate is assigned.
        /// </summary>
        protected DateTime m_createDate = DateTime.Now;
        private byte[] m_textData;

        public byte[] TextData
        {
            get => m_textData;
            set
            {
                // The array is kept by reference, so editing its bytes later changes the note
                // without raising either flag; assigning null or the same array still raises both.
                m_textData = value;
                HasNewData = IsModified = true;
            }
        }

        public DateTime CreateDate
        {
            get => m_createDate;
            set => m_createDate = value;
        }

        public bool HasNewData { get; set; }

        public bool IsModified { get; set; }

        public virtual bool IsReadOnly { get; set; }

        /// <summary>
        /// False for both a null and an empty array.
        /// </summary>
        public bool HasData => m_textData != null && m_textData.Length > 0;
    }

    public static class DatabaseManager
    {
        /// <summary>
        /// The modules whose sessions are read from a database; null reads every module.
        /// </summary>
        public static List<ModuleId> ModuleIds { get; set; }

        public static IDatabase Database { get; set; }
    }

    /// <summary>
    /// Keeps a property out of Clone.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CloneIgnoreAttribute : Attribute
    {
    }

    public static class CloneExtensions
    {
        /// <summary>
        /// Copies each readable property of the source that the target can set, skipping
        /// [CloneIgnore] ones, and returns the target.
        /// </summary>
        public static T Clone<T>(this object source, T target)
        {
            foreach (var property in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Indexers are skipped because GetValue without index arguments would throw for
                // them.
                if (!property.CanRead || property.GetIndexParameters().Length > 0 || property.IsDefined(typeof(CloneIgnoreAttribute), true))
                    continue;
                var targetProperty = target.GetType().GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance);
                // Types are checked, not converted: a string source property meeting an int target
                // of the same name is skipped silently.
                if (targetProperty != null && targetProperty.CanWrite && targetProperty.PropertyType.IsAssignableFrom(property.PropertyType))
                    targetProperty.SetValue(target, property.GetValue(source));
            }
            return target;
        }
    }
}
