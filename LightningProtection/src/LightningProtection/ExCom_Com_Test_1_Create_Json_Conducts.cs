/*
 * Exports the routing preferences of every duct in the active Revit document to a JSON file.
 * Execute collects all Duct elements, and for each one builds a ConductorType from the duct's
 * DuctType. That record holds the family and type names, the preferred junction type, one
 * RoutingPreference per rule group, and the writable, non-empty string parameters of the type. The
 * loop runs inside one manual transaction. After it is committed, the whole list is serialized
 * with Newtonsoft.Json and written to disk. Every caught exception is passed to AppMain.LoggerShow
 * rather than being thrown, so the command always reports success to Revit.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LightningProtection
{
    /// <summary>
    /// With TransactionMode.Manual, Revit opens no transaction for the command, so Execute has to
    /// start and commit its own. That is why the reads are wrapped in main_trans.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class ExCom_Com_Test_1_Create_Json_Conducts : IExternalCommand
    {
        /// <summary>
        /// Entry point that Revit calls when the command runs. It gathers one ConductorType per
        /// Duct instance, commits the transaction, and then serializes and writes the list. Because
        /// every failure is logged and swallowed, the return value is always Result.Succeeded and
        /// message is never set.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet eSet)
        {
            UIApplication app = commandData.Application;
            Autodesk.Revit.ApplicationServices.Application application = app.Application;
            UIDocument uidoc = app.ActiveUIDocument;
            Document doc = uidoc.Document;

            // OfClass(typeof(Duct)) returns only placed duct instances, not duct types. A document
            // with no ducts gives an empty list, so an empty JSON array is written.
            IList<Element> ducts = new FilteredElementCollector(doc).OfClass(typeof(Duct)).ToElements();

            ICollection<ElementId> ids = new List<ElementId>();

            // Accumulates one entry per duct instance, not per distinct type. For example, three
            // ducts of the same DuctType add three entries with identical contents.
            List<ConductorType> conductorTypes = new List<ConductorType>();

            // The transaction spans the whole collection loop and is committed only after every
            // duct has been processed. Nothing inside the loop modifies the document.
            using (Transaction main_trans = new Transaction(doc, "duct types"))
            {
                main_trans.Start();

                int types_i = 0;

                // Elements that are not Duct are passed over. Every iteration still increments
                // types_i before the type check.
                foreach (var element in ducts)
                {
                    types_i++;
                    if (element is Duct duct)
                    {
                        DuctType duct_type = duct.DuctType;
                        // A duct that reports no DuctType is skipped entirely and adds nothing to
                        // conductorTypes.
                        if (duct_type is null)
                            continue;
                        // All of the rule-group blocks below read rules from this one manager. A
                        // failure inside one block does not affect the others.
                        RoutingPreferenceManager rpm = duct_type.RoutingPreferenceManager;
                        ConductorType conductorType = new ConductorType();

                        conductorType.FamilyName = duct_type.FamilyName;
                        conductorType.Name = duct_type.Name;
                        // The lists are created here, before any group or parameter is read. If
                        // every later block fails, the entry still serializes with empty lists
                        // rather than nulls.
                        conductorType.ElementParametersAsString = new List<ElementParameterAsString>();
                        // The preferred junction type is stored as the underlying integer value of
                        // Revit's enum, not its name. The JSON therefore carries a number.
                        conductorType.PreferredJunctionType = (int)rpm.PreferredJunctionType;
                        conductorType.Preferences = new List<RoutingPreference>();
                        // Each rule group is read inside its own try block. If GetNumberOfRules or
                        // GetRule throws, that group's RoutingPreference is not added, and the
                        // remaining groups and parameters are still read.
                        try
                        {
                            Autodesk.Revit.DB.RoutingPreferenceRuleGroupType group_type = Autodesk.Revit.DB.RoutingPreferenceRuleGroupType.Segments;
                            RoutingPreference routingPreference = new RoutingPreference();
                            // RuleGroupType holds the enum's integer value. A reader of the JSON
                            // has to map that number back to a RoutingPreferenceRuleGroupType.
                            routingPreference.RuleGroupType = (int)group_type;
                            routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();
                            // If the group has zero rules, the loop body never runs and an empty
                            // RoutingPreference is still added for that group.
                            int numTypes = rpm.GetNumberOfRules(group_type);
                            for (int i = 0; i != numTypes; i++)
                            {
                                // Rules are read in index order, from 0 up to the count minus one,
                                // so FamilyPlusTypes keeps the rule order from the routing
                                // preferences.
                                RoutingPreferenceRule rule = rpm.GetRule(group_type, i);
                                ElementId tid = rule.MEPPartId;
                                // Document.GetElement returns null when the id does not resolve to
                                // an element. Such a rule falls through both branches below and is
                                // silently left out.
                                Element te = doc.GetElement(tid);

                                // Only rules whose part is a FamilySymbol contribute an entry,
                                // recorded as its family name plus type name. For example, with
                                // two elbow rules where the first points to a FamilySymbol and the
                                // second to some other element, one FamilyPlusType is added and
                                // the second element's class name is logged.
                                if (te is FamilySymbol f_type)
                                {
                                    routingPreference.FamilyPlusTypes.Add(new FamilyPlusType
                                    {
                                        FamilyName = f_type.FamilyName,
                                        TypeName = f_type.Name,
                                    });
                                }
                                else if (te is not null)
                                {
                                    // Logs only the .NET class name of the unexpected part
                                    // element, not its id or name.
                                    AppMain.LoggerShow(te.GetType().Name.ToString());
                                }
                            }
                            // Reached only if the whole rule loop finished. An exception partway
                            // through drops the entire group, including any entries gathered
                            // before it.
                            conductorType.Preferences.Add(routingPreference);
                        }
                        catch (System.Exception ex)
                        {
                            // The full exception text is logged and processing continues with the
                            // next rule group.
                            AppMain.LoggerShow(ex.ToString());
                        }

                        try
                        {
                            // Same procedure as the Segments block, applied to the Elbows rule
                            // group.
                            Autodesk.Revit.DB.RoutingPreferenceRuleGroupType group_type = Autodesk.Revit.DB.RoutingPreferenceRuleGroupType.Elbows;
                            RoutingPreference routingPreference = new RoutingPreference();
                            routingPreference.RuleGroupType = (int)group_type;
                            routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();
                            int numTypes = rpm.GetNumberOfRules(group_type);
                            for (int i = 0; i != numTypes; i++)
                            {
                                RoutingPreferenceRule rule = rpm.GetRule(group_type, i);
                                ElementId tid = rule.MEPPartId;
                                Element te = doc.GetElement(tid);

                                if (te is FamilySymbol f_type)
                                {
                                    routingPreference.FamilyPlusTypes.Add(new FamilyPlusType
                                    {
                                        FamilyName = f_type.FamilyName,
                                        TypeName = f_type.Name,
                                    });
                                }
                                else if (te is not null)
                                {
                                    AppMain.LoggerShow(te.GetType().Name.ToString());
                                }
                            }
                            conductorType.Preferences.Add(routingPreference);
                        }
                        catch (System.Exception ex)
                        {
                            AppMain.LoggerShow(ex.ToString());
                        }

                        try
                        {
                            // Same procedure for the Junctions rule group. Its entries sit
                            // alongside PreferredJunctionType, which was read earlier from the
                            // same manager.
                            Autodesk.Revit.DB.RoutingPreferenceRuleGroupType group_type = Autodesk.Revit.DB.RoutingPreferenceRuleGroupType.Junctions;
                            RoutingPreference routingPreference = new RoutingPreference();
                            routingPreference.RuleGroupType = (int)group_type;
                            routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();
                            int numTypes = rpm.GetNumberOfRules(group_type);
                            for (int i = 0; i != numTypes; i++)
                            {
                                RoutingPreferenceRule rule = rpm.GetRule(group_type, i);
                                ElementId tid = rule.MEPPartId;
                                Element te = doc.GetElement(tid);

                                if (te is FamilySymbol f_type)
                                {
                                    routingPreference.FamilyPlusTypes.Add(new FamilyPlusType
                                    {
                                        FamilyName = f_type.FamilyName,
                                        TypeName = f_type.Name,
                                    });
                                }
                                else if (te is not null)
                                {
                                    AppMain.LoggerShow(te.GetType().Name.ToString());
                                }
                            }
                            conductorType.Preferences.Add(routingPreference);
                        }
                        catch (System.Exception ex)
                        {
                            AppMain.LoggerShow(ex.ToString());
                        }

                        try
                        {
                            // Same procedure for the Crosses rule group.
                            Autodesk.Revit.DB.RoutingPreferenceRuleGroupType group_type = Autodesk.Revit.DB.RoutingPreferenceRuleGroupType.Crosses;
                            RoutingPreference routingPreference = new RoutingPreference();
                            routingPreference.RuleGroupType = (int)group_type;
                            routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();
                            int numTypes = rpm.GetNumberOfRules(group_type);
                            for (int i = 0; i != numTypes; i++)
                            {
                                RoutingPreferenceRule rule = rpm.GetRule(group_type, i);
                                ElementId tid = rule.MEPPartId;
                                Element te = doc.GetElement(tid);

                                if (te is FamilySymbol f_type)
                                {
                                    routingPreference.FamilyPlusTypes.Add(new FamilyPlusType
                                    {
                                        FamilyName = f_type.FamilyName,
                                        TypeName = f_type.Name,
                                    });
                                }
                                else if (te is not null)
                                {
                                    AppMain.LoggerShow(te.GetType().Name.ToString());
                                }
                            }
                            conductorType.Preferences.Add(routingPreference);
                        }
                        catch (System.Exception ex)
                        {
                            AppMain.LoggerShow(ex.ToString());
                        }

                        try
                        {
                            // Same procedure for the Transitions rule group.
                            Autodesk.Revit.DB.RoutingPreferenceRuleGroupType group_type = Autodesk.Revit.DB.RoutingPreferenceRuleGroupType.Transitions;
                            RoutingPreference routingPreference = new RoutingPreference();
                            routingPreference.RuleGroupType = (int)group_type;
                            routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();
                            int numTypes = rpm.GetNumberOfRules(group_type);
                            for (int i = 0; i != numTypes; i++)
                            {
                                RoutingPreferenceRule rule = rpm.GetRule(group_type, i);
                                ElementId tid = rule.MEPPartId;
                                Element te = doc.GetElement(tid);

                                if (te is FamilySymbol f_type)
                                {
                                    routingPreference.FamilyPlusTypes.Add(new FamilyPlusType
                                    {
                                        FamilyName = f_type.FamilyName,
                                        TypeName = f_type.Name,
                                    });
                                }
                                else if (te is not null)
                                {
                                    AppMain.LoggerShow(te.GetType().Name.ToString());
                                }
                            }
                            conductorType.Preferences.Add(routingPreference);
                        }
                        catch (System.Exception ex)
                        {
                            AppMain.LoggerShow(ex.ToString());
                        }

                        try
                        {
                            // Same procedure for the Unions rule group.
                            Autodesk.Revit.DB.RoutingPreferenceRuleGroupType group_type = Autodesk.Revit.DB.RoutingPreferenceRuleGroupType.Unions;
                            RoutingPreference routingPreference = new RoutingPreference();
                            routingPreference.RuleGroupType = (int)group_type;
                            routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();
                            int numTypes = rpm.GetNumberOfRules(group_type);
                            for (int i = 0; i != numTypes; i++)
                            {
                                RoutingPreferenceRule rule = rpm.GetRule(group_type, i);
                                ElementId tid = rule.MEPPartId;
                                Element te = doc.GetElement(tid);

                                if (te is FamilySymbol f_type)
                                {
                                    routingPreference.FamilyPlusTypes.Add(new FamilyPlusType
                                    {
                                        FamilyName = f_type.FamilyName,
                                        TypeName = f_type.Name,
                                    });
                                }
                                else if (te is not null)
                                {
                                    AppMain.LoggerShow(te.GetType().Name.ToString());
                                }
                            }
                            conductorType.Preferences.Add(routingPreference);
                        }
                        catch (System.Exception ex)
                        {
                            AppMain.LoggerShow(ex.ToString());
                        }

                        try
                        {
                            // Same procedure for the MechanicalJoints rule group.
                            Autodesk.Revit.DB.RoutingPreferenceRuleGroupType group_type = Autodesk.Revit.DB.RoutingPreferenceRuleGroupType.MechanicalJoints;
                            RoutingPreference routingPreference = new RoutingPreference();
                            routingPreference.RuleGroupType = (int)group_type;
                            routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();
                            int numTypes = rpm.GetNumberOfRules(group_type);
                            for (int i = 0; i != numTypes; i++)
                            {
                                RoutingPreferenceRule rule = rpm.GetRule(group_type, i);
                                ElementId tid = rule.MEPPartId;
                                Element te = doc.GetElement(tid);

                                if (te is FamilySymbol f_type)
                                {
                                    routingPreference.FamilyPlusTypes.Add(new FamilyPlusType
                                    {
                                        FamilyName = f_type.FamilyName,
                                        TypeName = f_type.Name,
                                    });
                                }
                                else if (te is not null)
                                {
                                    AppMain.LoggerShow(te.GetType().Name.ToString());
                                }
                            }
                            conductorType.Preferences.Add(routingPreference);
                        }
                        catch (System.Exception ex)
                        {
                            AppMain.LoggerShow(ex.ToString());
                        }

                        try
                        {
                            // Same procedure for the TransitionsRectangularToRound rule group.
                            Autodesk.Revit.DB.RoutingPreferenceRuleGroupType group_type = Autodesk.Revit.DB.RoutingPreferenceRuleGroupType.TransitionsRectangularToRound;
                            RoutingPreference routingPreference = new RoutingPreference();
                            routingPreference.RuleGroupType = (int)group_type;
                            routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();
                            int numTypes = rpm.GetNumberOfRules(group_type);
                            for (int i = 0; i != numTypes; i++)
                            {
                                RoutingPreferenceRule rule = rpm.GetRule(group_type, i);
                                ElementId tid = rule.MEPPartId;
                                Element te = doc.GetElement(tid);

                                if (te is FamilySymbol f_type)
                                {
                                    routingPreference.FamilyPlusTypes.Add(new FamilyPlusType
                                    {
                                        FamilyName = f_type.FamilyName,
                                        TypeName = f_type.Name,
                                    });
                                }
                                else if (te is not null)
                                {
                                    AppMain.LoggerShow(te.GetType().Name.ToString());
                                }
                            }
                            conductorType.Preferences.Add(routingPreference);
                        }
                        catch (System.Exception ex)
                        {
                            AppMain.LoggerShow(ex.ToString());
                        }

                        try
                        {
                            // Same procedure for the TransitionsRectangularToOval rule group.
                            Autodesk.Revit.DB.RoutingPreferenceRuleGroupType group_type = Autodesk.Revit.DB.RoutingPreferenceRuleGroupType.TransitionsRectangularToOval;
                            RoutingPreference routingPreference = new RoutingPreference();
                            routingPreference.RuleGroupType = (int)group_type;
                            routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();
                            int numTypes = rpm.GetNumberOfRules(group_type);
                            for (int i = 0; i != numTypes; i++)
                            {
                                RoutingPreferenceRule rule = rpm.GetRule(group_type, i);
                                ElementId tid = rule.MEPPartId;
                                Element te = doc.GetElement(tid);

                                if (te is FamilySymbol f_type)
                                {
                                    routingPreference.FamilyPlusTypes.Add(new FamilyPlusType
                                    {
                                        FamilyName = f_type.FamilyName,
                                        TypeName = f_type.Name,
                                    });
                                }
                                else if (te is not null)
                                {
                                    AppMain.LoggerShow(te.GetType().Name.ToString());
                                }
                            }
                            conductorType.Preferences.Add(routingPreference);
                        }
                        catch (System.Exception ex)
                        {
                            AppMain.LoggerShow(ex.ToString());
                        }

                        try
                        {
                            // Same procedure for the TransitionsOvalToRound rule group.
                            Autodesk.Revit.DB.RoutingPreferenceRuleGroupType group_type = Autodesk.Revit.DB.RoutingPreferenceRuleGroupType.TransitionsOvalToRound;
                            RoutingPreference routingPreference = new RoutingPreference();
                            routingPreference.RuleGroupType = (int)group_type;
                            routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();
                            int numTypes = rpm.GetNumberOfRules(group_type);
                            for (int i = 0; i != numTypes; i++)
                            {
                                RoutingPreferenceRule rule = rpm.GetRule(group_type, i);
                                ElementId tid = rule.MEPPartId;
                                Element te = doc.GetElement(tid);

                                if (te is FamilySymbol f_type)
                                {
                                    routingPreference.FamilyPlusTypes.Add(new FamilyPlusType
                                    {
                                        FamilyName = f_type.FamilyName,
                                        TypeName = f_type.Name,
                                    });
                                }
                                else if (te is not null)
                                {
                                    AppMain.LoggerShow(te.GetType().Name.ToString());
                                }
                            }
                            conductorType.Preferences.Add(routingPreference);
                        }
                        catch (System.Exception ex)
                        {
                            AppMain.LoggerShow(ex.ToString());
                        }

                        try
                        {
                            Autodesk.Revit.DB.RoutingPreferenceRuleGroupType group_type = Autodesk.Revit.DB.RoutingPreferenceRuleGroupType.TransitionsOvalToRound;
                            RoutingPreference routingPreference = new RoutingPreference();
                            routingPreference.RuleGroupType = (int)group_type;
                            routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();
                            int numTypes = rpm.GetNumberOfRules(group_type);
                            for (int i = 0; i != numTypes; i++)
                            {
                                RoutingPreferenceRule rule = rpm.GetRule(group_type, i);
                                ElementId tid = rule.MEPPartId;
                                Element te = doc.GetElement(tid);

                                if (te is FamilySymbol f_type)
                                {
                                    routingPreference.FamilyPlusTypes.Add(new FamilyPlusType
                                    {
                                        FamilyName = f_type.FamilyName,
                                        TypeName = f_type.Name,
                                    });
                                }
                                else if (te is not null)
                                {
                                    AppMain.LoggerShow(te.GetType().Name.ToString());
                                }
                            }
                            conductorType.Preferences.Add(routingPreference);
                        }
                        catch (System.Exception ex)
                        {
                            AppMain.LoggerShow(ex.ToString());
                        }

                        try
                        {
                            // Same procedure for the Caps rule group, the last group read before
                            // the type's parameters.
                            Autodesk.Revit.DB.RoutingPreferenceRuleGroupType group_type = Autodesk.Revit.DB.RoutingPreferenceRuleGroupType.Caps;
                            RoutingPreference routingPreference = new RoutingPreference();
                            routingPreference.RuleGroupType = (int)group_type;
                            routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();
                            int numTypes = rpm.GetNumberOfRules(group_type);
                            for (int i = 0; i != numTypes; i++)
                            {
                                RoutingPreferenceRule rule = rpm.GetRule(group_type, i);
                                ElementId tid = rule.MEPPartId;
                                Element te = doc.GetElement(tid);

                                if (te is FamilySymbol f_type)
                                {
                                    routingPreference.FamilyPlusTypes.Add(new FamilyPlusType
                                    {
                                        FamilyName = f_type.FamilyName,
                                        TypeName = f_type.Name,
                                    });
                                }
                                else if (te is not null)
                                {
                                    AppMain.LoggerShow(te.GetType().Name.ToString());
                                }
                            }
                            conductorType.Preferences.Add(routingPreference);
                        }
                        catch (System.Exception ex)
                        {
                            AppMain.LoggerShow(ex.ToString());
                        }
                        // Once the routing groups are done, the duct type's own parameters are
                        // copied as name/value string pairs. An exception while enumerating the
                        // set abandons the remaining parameters but keeps the groups already
                        // gathered.
                        try
                        {
                            ParameterSet parameters = duct_type.Parameters;
                            foreach (Parameter p in parameters)
                            {
                                if (p is not null)
                                {
                                    // Only parameters stored as strings are exported. Numeric,
                                    // integer and ElementId parameters are skipped, so the JSON
                                    // holds no converted values.
                                    if (p.StorageType == StorageType.String)
                                    {
                                        // Read-only string parameters are left out. Only
                                        // parameters the user can edit end up in
                                        // ElementParametersAsString.
                                        if (!p.IsReadOnly)
                                        {
                                            // A per-parameter try block means one parameter that
                                            // throws is logged and skipped without losing the
                                            // others.
                                            try
                                            {
                                                ElementParameterAsString elementParameterAsString = new ElementParameterAsString { Name = p.Definition.Name, ValueAsString = p.AsString() };
                                                // Parameters whose value is null or empty are not
                                                // added. As a result, a type whose writable string
                                                // parameters are all blank exports an empty list.
                                                if (!String.IsNullOrEmpty(p.AsString()))
                                                    conductorType.ElementParametersAsString.Add(elementParameterAsString);
                                            }
                                            catch (System.Exception ex)
                                            {
                                                AppMain.LoggerShow(ex.ToString());
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            AppMain.LoggerShow(ex.ToString());
                        }
                        // The entry is added after all groups and parameters have been attempted,
                        // whatever their individual failures, so every duct with a non-null type
                        // produces exactly one entry.
                        conductorTypes.Add(conductorType);
                    }
                }

                // The commit runs only after the loop completes normally. An exception escaping
                // the loop would leave the transaction uncommitted when the using block disposes
                // it.
                main_trans.Commit();
            }
            // Serialization and writing happen after the transaction is closed, so a file error
            // cannot affect the document.
            try
            {
                // Serializes the entire list in one call, with the default Newtonsoft.Json
                // settings and no indentation. Enum-derived fields appear as numbers because they
                // were stored as ints.
                string json = JsonConvert.SerializeObject(conductorTypes);
                // File.WriteAllText replaces any existing file at this path. Passing Encoding.UTF8
                // writes a byte order mark before the JSON text. A missing directory or an access
                // error throws, and the catch below handles it.
                File.WriteAllText(Path.Combine("H:\\Veltetec\\Conductors\\conductors.json") ?? "", json, Encoding.UTF8);
                // The full JSON text is also passed to the logger, so its length grows with the
                // number of ducts.
                AppMain.LoggerShow(json);
            }
            catch (System.Exception ex)
            {
                // A serialization or write failure is only logged. The command still returns
                // Succeeded, and no file may exist afterwards.
                AppMain.LoggerShow(ex.ToString());
            }
            return Result.Succeeded;
        }

        /// <summary>
        /// Logs the name and value of every writable string parameter of the given element, one
        /// call per parameter. Unlike the export loop in Execute, it also logs parameters whose
        /// value is null or empty, and it collects nothing.
        /// </summary>
        static internal void fg(Element element)
        {
            ParameterSet parameters = element.Parameters;
            foreach (Parameter p in parameters)
            {
                if (p is not null)
                {
                    // Applies the same filter as Execute: string storage first, then not
                    // read-only.
                    if (p.StorageType == StorageType.String)
                    {
                        if (!p.IsReadOnly)
                            AppMain.LoggerShow(p.Definition.Name + ": " + p.AsString());
                    }
                }
            }
        }
    }
}
