/*
 * Extension methods that store and remove any IEntity through EntityStore; Save first validates
 * [Required] properties by reflection and stamps CreatedDate, and Delete runs the entity's delete
 * hook first.
 */
using CALRIBEX.LANVARO.Model.Attribute;
using System;
using System.Reflection;

namespace CALRIBEX.LANVARO.Model
{
    public static class EntityExtension
    {
        /// <summary>
        /// Stores the entity and writes the data file; with validate, a [Required] property left
        /// null or empty throws instead.
        /// </summary>
        public static void Save(this IEntity entity, bool validate = true)
        {
            if (validate)
            {
                foreach (PropertyInfo property in entity.GetType().GetProperties())
                {
                    // A value counts as present when its text is non-empty, so 0 or false passes.
                    if (property.IsDefined(typeof(RequiredAttribute), true) && string.IsNullOrEmpty(property.GetValue(entity)?.ToString()))
                    {
                        throw new System.ComponentModel.DataAnnotations.ValidationException(property.Name + " is required.");
                    }
                }
            }
            Entity item = entity as Entity;
            // Only the first save stamps the time; later saves keep it.
            if (item != null && item.CreatedDate == default(DateTime))
            {
                item.CreatedDate = DateTime.UtcNow;
            }
            EntityStore.Store(entity);
        }

        public static void Delete(this IEntity entity)
        {
            (entity as Entity)?.BeforeDelete();
            EntityStore.Remove(entity);
        }
    }
}
