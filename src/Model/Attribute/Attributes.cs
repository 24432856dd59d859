/*
 * Attributes that mark model members or carry metadata for them; they hold values and contain no
 * logic. Save in EntityExtension reads RequiredAttribute and rejects a marked property that is
 * null or empty; the others keep only what their constructors and setters are given.
 */
namespace CALRIBEX.LANVARO.Model.Attribute
{
    /// <summary>
    /// Marks a property the entity store writes to and reads from the data file.
    /// </summary>
    public class PersistedStateAttribute : System.Attribute
    {
    }

    /// <summary>
    /// Marks a property or parameter that Save refuses to store when null or empty.
    /// </summary>
    public class RequiredAttribute : System.Attribute
    {
    }

    /// <summary>
    /// InsertPath, DefaultOutput, Searchable and DefaultSortValue are empty markers that only flag
    /// a member.
    /// </summary>
    public class InsertPathAttribute : System.Attribute
    {
    }

    public class DefaultOutputAttribute : System.Attribute
    {
    }

    public class SearchableAttribute : System.Attribute
    {
    }

    public class DefaultSortValueAttribute : System.Attribute
    {
    }

    /// <summary>
    /// Name is null unless set in the attribute usage.
    /// </summary>
    public class PersistedEntityAttribute : System.Attribute
    {
        public virtual string Name
        {
            get;
            set;
        }
    }

    /// <summary>
    /// View is the only value, so it is also the default.
    /// </summary>
    public enum Availability
    {
        View
    }

    public class AvailabilityAttribute : System.Attribute
    {
        /// <summary>
        /// The parameterless form leaves Availability null, which stays distinct from View.
        /// </summary>
        public AvailabilityAttribute()
        {
        }

        public AvailabilityAttribute(Availability availability)
        {
            Availability = availability;
        }

        public virtual Availability? Availability
        {
            get;
            set;
        }
    }

    public enum ConditionalAvailabilityMode
    {
        /// <summary>
        /// Selected is the only mode.
        /// </summary>
        Selected
    }

    /// <summary>
    /// The member is available only while the named member holds the given value.
    /// </summary>
    public class ConditionalAvailabilityAttribute : System.Attribute
    {
        /// <summary>
        /// Value is typed object, so any attribute constant, such as an enum member, can be given.
        /// </summary>
        public ConditionalAvailabilityAttribute(string member, ConditionalAvailabilityMode mode, object value)
        {
            Member = member;
            Mode = mode;
            Value = value;
        }

        public virtual string Member
        {
            get;
            set;
        }

        public virtual ConditionalAvailabilityMode Mode
        {
            get;
            set;
        }

        public virtual object Value
        {
            get;
            set;
        }
    }

    public class PropertyContextAttribute : System.Attribute
    {
        public PropertyContextAttribute(string context)
        {
            Context = context;
        }

        public virtual string Context
        {
            get;
            set;
        }
    }

    public class FormatStringAttribute : System.Attribute
    {
        public FormatStringAttribute(string format)
        {
            Format = format;
        }

        public virtual string Format
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Group and name are stored in the order given; nothing checks them.
    /// </summary>
    public class ArtworkAttribute : System.Attribute
    {
        public ArtworkAttribute(string group, string name)
        {
            Group = group;
            Name = name;
        }

        public virtual string Group
        {
            get;
            set;
        }

        public virtual string Name
        {
            get;
            set;
        }
    }

    public class SettingsItemAttribute : System.Attribute
    {
        public SettingsItemAttribute(string group, string name)
        {
            Group = group;
            Name = name;
        }

        public virtual string Group
        {
            get;
            set;
        }

        public virtual string Name
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Both texts are null unless set by name in the attribute usage.
    /// </summary>
    public class ModelMethodAttribute : System.Attribute
    {
        public virtual string GroupName
        {
            get;
            set;
        }

        public virtual string ConfirmMessage
        {
            get;
            set;
        }
    }
}
