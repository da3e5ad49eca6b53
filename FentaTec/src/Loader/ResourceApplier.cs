/*
 * Applies a type's compiled .resources to an object at run time, in the way designer code applies
 * them. It loads the culture-specific resource, or the neutral one, and records the keys it
 * contains. It collects the object's instance fields and suspends layout while it works. For each
 * field object it picks a resource name and applies its properties, fills list entries, applies
 * "$this" to the object itself and then resumes layout.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Drawing;
using System.ComponentModel;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;
using System.IO;

namespace Loader
{
    public static class ResourceApplier
    {        
        /// <summary>
        /// inst is the object whose own type names the resource stream and owns the fields.
        /// </summary>
        public static void load_resources(System.Object inst)
        {
            Type t = inst.GetType();
            MethodInfo mi = null;
            
            if (inst is Control)
                ((Control)inst).SuspendLayout();                

            try
            {
                CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
                // For example, type Demo.MainForm in culture de-DE looks first for
                // "Demo.MainForm.de-DE.resources", then for "Demo.MainForm.resources".
                string resource_name = t.FullName + "." + culture.Name + ".resources";
                Stream s = t.Assembly.GetManifestResourceStream(resource_name);                
                if (s == null)
                    s = t.Assembly.GetManifestResourceStream(t.FullName + ".resources");
                if (s == null)
                    return;

                ResourceSet rs = new ResourceSet(s);
                IDictionaryEnumerator rs_enum = rs.GetEnumerator();
                Hashtable has_resource_table = new Hashtable();
                // The keys are copied into a set and the ResourceSet is closed. Later key checks
                // use this set, and values are read through ComponentResourceManager.
                while (rs_enum.MoveNext())
                {
                    has_resource_table.Add(rs_enum.Key, null);
                }
                rs.Close();
                
                if (has_resource_table.Count == 0)
                    return;
                FieldInfo[] fis;
                if (inst is System.ComponentModel.Component)
                {
                    int count = 0;
                    Type cur_type = t;
                    // Walks from the runtime type up through its base types and stops before
                    // System.ComponentModel.Component, so that class's own fields are not
                    // included.
                    while (cur_type != null)
                    {
                        FieldInfo[] fs = cur_type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                        count += fs.Length;
                        cur_type = cur_type.BaseType;
                        if (cur_type == typeof(System.ComponentModel.Component))
                            break;
                    }
                    // The first pass only counts fields so that the array can be sized; the second
                    // pass fills it in the same order.
                    fis = new FieldInfo[count];
                    cur_type = t;
                    count = 0;
                    while (cur_type != null)
                    {
                        FieldInfo[] fs = cur_type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                        for (int i = 0; i < fs.Length; i++)
                        {
                            fis[count] = fs[i];
                            count++;
                        }
                        cur_type = cur_type.BaseType;
                        if (cur_type == typeof(System.ComponentModel.Component))
                            break;
                    }
                }
                else
                    fis = t.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

                // Child controls that have their own children get their layout suspended here; the
                // final loop resumes them. Errors reading a field are ignored.
                for(int i = 0;i<fis.Length;i++)
                {
                    FieldInfo fi = fis[i];
                    if (fi.FieldType.IsClass)
                    {
                        try
                        {
                            Object inst_obj = fi.GetValue(inst);
                            if (inst_obj == null)
                                continue;
                            if (inst_obj is Control)
                            {
                                Control inst_control = (Control)inst_obj;
                                if (inst_control.Controls.Count > 0)
                                    inst_control.SuspendLayout();
                            }
                        }
                        catch {
                        }

                    }
                    
                }

                ComponentResourceManager resources = new ComponentResourceManager(t);
                for (int i = 0; i < fis.Length; i++)
                {
                    FieldInfo fi = fis[i];
                    // Fields marked NonSerialized are skipped in this pass.
                    if (fi.IsNotSerialized)
                    {
                        continue;
                    }
                    if (!fi.FieldType.IsClass)
                        continue;


                    Object ref_obj = fi.GetValue(inst);
                    if (ref_obj == null)
                        continue;

                    // The resource name is taken from a string Name property when there is one;
                    // errors reading it are ignored.
                    PropertyInfo pi = ref_obj.GetType().GetProperty("Name", typeof(string));
                    string name = null;

                    if (pi != null)
                    {                        
                        try
                        {
                            name = (string)pi.GetValue(ref_obj, null);
                        }
                        catch { }
                    }

                    if (name == null || name == "")
                    {
                        // Without a name, the code looks for a parameterless property getter on
                        // inst whose return type exactly matches the object's type and which
                        // returns this same instance. That property's name is then used.
                        PropertyInfo[] pis = t.GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                        
                        for (int j = 0; j < pis.Length; j++)
                        {
                            mi = pis[j].GetGetMethod(true);
                            if (mi != null && mi.ReturnType == ref_obj.GetType())
                            {
                                ParameterInfo[] pp = mi.GetParameters();
                                if (pp.Length == 0)
                                {
                                    Object ret_object = mi.Invoke(inst, null);
                                    if (ret_object == ref_obj)
                                    {
                                        name = pis[j].Name;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if (name == null || name == "")
                    {
                        // The last fallback is the field's own name.
                        name = fi.Name;
                    }

                    if (name != null && name != "")
                    {
                        try
                        {                            
                            // A failure to apply resources is shown in a message box; the loop
                            // then goes on to the list properties.
                            resources.ApplyResources(ref_obj, name);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }

                        PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(ref_obj);
                        for (int j = 0; j < pdc.Count; j++)
                        {
                            PropertyDescriptor pd = pdc[j];
                            try
                            {
                                Object ob_value = pd.GetValue(ref_obj);
                                // List properties are filled from keys such as "listBox1.Items",
                                // "listBox1.Items1", "listBox1.Items2". Only existing slots (k
                                // below Count) are replaced, so entries are never added.
                                if (ob_value is IList)
                                {
                                    int k = 0;

                                    IList ob_list = (IList)ob_value;
                                    while (k < ob_list.Count)
                                    {
                                        String rn = name + '.' + pd.Name;
                                        if (k > 0) 
                                            rn += k.ToString();
                                        if (has_resource_table.ContainsKey(rn))
                                        {
                                            try
                                            {
                                                Object ob_elem = resources.GetObject(rn);
                                                ob_list[k] = ob_elem;
                                            }
                                            catch
                                            {

                                            }
                                        }
                                        k++;
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                try {
                    // "$this" holds the resources for inst itself; errors here are ignored.
                    resources.ApplyResources(inst, "$this");
                } catch {
                }                

                if (has_resource_table.ContainsKey("$this.AutoScaleDimensions"))
                {
                    // A stored Size is turned into a SizeF; for example, 96 by 96 becomes 96F by
                    // 96F.
                    Object objOrgAutoScaleDimensions = resources.GetObject("$this.AutoScaleDimensions");
                    
                    if (objOrgAutoScaleDimensions is Size)
                    {
                        Size size = (Size)objOrgAutoScaleDimensions;
                        ((ContainerControl)inst).AutoScaleDimensions = new SizeF(size.Width, size.Height);
                    }
                }

                // Resumes the child controls suspended in the first field loop, without forcing an
                // immediate layout.
                for (int i = 0; i < fis.Length; i++)
                {
                    FieldInfo fi = fis[i];
                    if (!fi.FieldType.IsClass)
                        continue;

                    Object inst_obj = fi.GetValue(inst);
                    if (inst_obj == null)
                        continue;
                    if (inst_obj is Control)
                    {
                        Control inst_control = (Control)inst_obj;
                        if (inst_control.Controls.Count > 0)
                            inst_control.ResumeLayout(false);
                    }
                }

            }
            finally{
                // Runs on every exit, including the early returns, so the layout of inst is always
                // resumed.
                if(inst is Control)
                    ((Control)inst).ResumeLayout(false);
            }
        }
    }
}
