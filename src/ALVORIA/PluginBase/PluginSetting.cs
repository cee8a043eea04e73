/*
 * Holds one named setting loaded by PluginManagement and writes changes back to its key record
 * through Parent's organization service. Update creates a key record linked to the parent's
 * settings record when Id is empty and stores the new id; otherwise it updates the stored value of
 * the existing record.
 */
using Microsoft.Xrm.Sdk;
using System;

namespace ALVORIA.PluginBase
{
    public class PluginSetting
    {

        public Guid Id { get; set; } = Guid.Empty;
        public string Name { get; set; }
        public string Value { get; set; }
        public PluginManagement Parent { get; set; }

        public PluginSetting()
        {

        }

        public override string ToString()
        {
            // Values longer than 40 characters are cut, so a 50-character value prints as the
            // name, a colon and its first 40 characters.
            return (this.Value?.Length ?? 0) > 40 ? Name + ":" + this.Value.Substring(0, 40) : Name + ":" + this.Value;
        }
        /// <summary>
        /// Returns false without writing when Parent is missing or its settings record cannot be
        /// found, and any exception from the service is swallowed and also gives false. A
        /// successful create sets Id, so a second call updates rather than creating a duplicate.
        /// </summary>
        public bool Update()
        {
            try
            {

                if (this.Parent == null) return false;
                if (this.Parent.SettingsID == Guid.Empty) return false;

                Entity ent = null;

                if (Id == Guid.Empty)
                {
                    ent = new Entity("alvoria_belmetix_key");
                    ent.Attributes.Add("alvoria_name", this.Name);
                    ent.Attributes.Add("alvoria_belmetix_settingsid", new EntityReference("alvoria_belmetix_settings", Parent.SettingsID));
                    ent.Attributes.Add("alvoria_keyvalue", Value);

                    Id = this.Parent.Service.Create(ent);
                }
                else
                {
                    ent = Parent.Service.Retrieve("alvoria_belmetix_key", Id, this.Parent.SettingsKeyColumns);
                    ent["alvoria_keyvalue"] = Value;
                    Parent.Service.Update(ent);
                }

                return true;

            }
            catch { }

            return false;
        }
    }
}
