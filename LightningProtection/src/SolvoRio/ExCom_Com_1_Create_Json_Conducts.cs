/*
 * Exports the routing-preference setup of every duct's type in the active Revit document to a JSON
 * file, alongside three commands that only show a message box. The export command collects duct
 * instances, opens one transaction, and builds one ConductorType per duct. Each record gets the
 * type's family and type names, its preferred junction type, one RoutingPreference per rule group
 * read, and its writable non-empty string parameters. After the transaction commits, the list is
 * serialized with Newtonsoft.Json, written to a fixed file path and echoed to the log. The
 * document reaches the logging helpers through a DocumentContext passed by ref, which must have
 * its doc field set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using GeometryObject = Autodesk.Revit.DB.GeometryObject;
using Newtonsoft.Json;
using System.IO;

namespace SolvoRio {
    /// <summary>
    /// Manual transaction mode lets the command open and commit its own Transaction around the duct
    /// scan.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(RegenerationOption.Manual)]
    public class ExCom_Com_Test_1_Create_Json_Conducts : IExternalCommand {
        /// <summary>
        /// Holds the document so helpers can take it by ref, sharing the same document reference
        /// without passing it as a separate argument.
        /// </summary>
        private struct DocumentContext {
            /// <summary>
            /// Starts as null in a default struct, so it must be set before any helper that calls
            /// GetElement through it runs.
            /// </summary>
            public Document doc;
        }

        /// <summary>
        /// Runs the whole export in one pass: collect ducts, read each type inside a transaction,
        /// commit, then serialize and write. Each failure inside the per-type reading and the file
        /// write is caught and logged, and Succeeded is returned on each path the method returns
        /// by.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet) {
            //Получение объекта приложения Revit
            UIApplication uiapp = commandData.Application;
            Application app = uiapp.Application;
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            // All element lookups below resolve ids against this document, which is the one active
            // when the command starts.
            Document doc = uiDoc.Document;

            // Setting the only field before first use makes the struct definitely assigned, which
            // C# requires before it can be passed by ref to the helpers.
            DocumentContext context;
            context.doc = doc;

            // This collects duct instances, not duct types. A type used by several ducts is
            // exported once per duct, so the JSON can hold repeated entries for the same type.
            IList<Element> colDucts = new FilteredElementCollector(context.doc)
                .OfClass(typeof(Duct))
                .ToElements();

            List<ElementId> ids = new List<ElementId>();

            // Receives one record per duct that has a DuctType, in the order the collector yields
            // the ducts, and is the only object serialized at the end.
            List<ConductorType> conductorTypes = new List<ConductorType>();

            // The using block disposes the transaction whether or not Commit is reached. Every
            // duct type is read while this transaction is open.
            using(Transaction t = new Transaction(context.doc, "duct types")) {
                t.Start();

                // Ducts are handled one after another. A failure inside one rule group or the
                // parameter scan is logged, and the loop still moves on to the next duct.
                foreach(Element col in colDucts) {
                    // OfClass already limits the collection to Duct. The type pattern also skips
                    // any duct whose DuctType is not a DuctType.
                    if(col is Duct duct) {
                        if(duct.DuctType is DuctType type) {
                            // The same manager is read by every rule-group block below, so all
                            // groups for a record describe one duct type.
                            RoutingPreferenceManager rpm = type.RoutingPreferenceManager;

                            // A fresh record per duct. Two ducts of the same type produce two
                            // equal, separate records.
                            ConductorType conductorType = new ConductorType();

                            // Family and type names are written as text, so the JSON identifies
                            // the type by name rather than by element id.
                            conductorType.FamilyName = type.FamilyName;
                            conductorType.Name = type.Name;
                            // Created empty up front, so the serialized record holds an empty
                            // array, not null, when no string parameter qualifies or the parameter
                            // scan fails early.
                            conductorType.ElementParametersAsString = new List<ElementParameterAsString>();
                            // The enum is stored as its integer value, so whatever reads the JSON
                            // must map it back using the same Revit enum numbering.
                            conductorType.PreferredJunctionType = (int) rpm.PreferredJunctionType;
                            // Also created empty before any group is read. If all eleven blocks
                            // fail, the record still serializes with an empty Preferences array.
                            conductorType.Preferences = new List<RoutingPreference>();

                            // Each rule group has its own try block, so an exception while reading
                            // one group is logged and the remaining groups are still read. The Add
                            // to Preferences comes after the loop, so a group that throws part-way
                            // contributes nothing, not a partial list.
                            try {
                                // Segments is read first. The blocks that follow repeat this
                                // pattern and differ only in the group value assigned to gt.
                                RoutingPreferenceRuleGroupType gt = RoutingPreferenceRuleGroupType.Segments;

                                RoutingPreference routingPreference = new RoutingPreference();
                                // RuleGroupType is written as an integer for the same reason.
                                // Preferences keeps the order in which the groups are read below,
                                // so a reader should go by this field rather than by position.
                                routingPreference.RuleGroupType = (int) gt;
                                // Family-and-type pairs are appended in rule index order, so the
                                // first entry matches rule 0 of this group.
                                routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();

                                // The count is read once, before the loop. With zero rules the
                                // loop body never runs, and an empty FamilyPlusTypes list is still
                                // added for this group.
                                for(int i = 0, iCount = rpm.GetNumberOfRules(gt); i != iCount; ++i) {
                                    // GetRule is called with indexes 0 to count-1 only, because
                                    // the loop stops when i equals the count read at its start.
                                    ElementId mepId = rpm.GetRule(gt, i).MEPPartId;
                                    // The part id is resolved against the same document the duct
                                    // came from, through the shared context.
                                    Element element = context.doc.GetElement(mepId);

                                    // Only rules whose part resolves to a FamilySymbol are
                                    // exported. Other element kinds are logged by their type name.
                                    // An id that resolves to null is skipped without any log.
                                    if(element is FamilySymbol familySymbol) {
                                        // Only names are kept. A consumer must find the family and
                                        // type by these two strings, because no element id is
                                        // written.
                                        routingPreference.FamilyPlusTypes.Add(new FamilyPlusType() {
                                            FamilyName = familySymbol.FamilyName,
                                            TypeName = familySymbol.Name
                                        });
                                    } else {
                                        if(element != null) {
                                            // Only the runtime type name is logged, not the
                                            // element id or name, so the log shows which kind of
                                            // element was met but not which one.
                                            AppMain.LoggerShow(element.GetType().Name.ToString());
                                        }
                                    }
                                }

                                // This group is added only if every rule in it was read without an
                                // exception.
                                conductorType.Preferences.Add(routingPreference);
                            } catch(Exception e) {
                                // The full exception text, including the stack trace, goes to the
                                // log. The block then falls through to the next group.
                                AppMain.LoggerShow(e.ToString());
                            }

                            try {
                                // Elbows, handled the same way as Segments, including the
                                // empty-list case for zero rules.
                                RoutingPreferenceRuleGroupType gt = RoutingPreferenceRuleGroupType.Elbows;

                                RoutingPreference routingPreference = new RoutingPreference();
                                routingPreference.RuleGroupType = (int) gt;
                                routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();

                                for(int i = 0, iCount = rpm.GetNumberOfRules(gt); i != iCount; ++i) {
                                    ElementId mepId = rpm.GetRule(gt, i).MEPPartId;
                                    Element element = context.doc.GetElement(mepId);

                                    if(element is FamilySymbol familySymbol) {
                                        routingPreference.FamilyPlusTypes.Add(new FamilyPlusType() {
                                            FamilyName = familySymbol.FamilyName,
                                            TypeName = familySymbol.Name
                                        });
                                    } else {
                                        if(element != null) {
                                            AppMain.LoggerShow(element.GetType().Name.ToString());
                                        }
                                    }
                                }

                                conductorType.Preferences.Add(routingPreference);
                            } catch(Exception e) {
                                AppMain.LoggerShow(e.ToString());
                            }

                            try {
                                // Junctions, with the same per-group try block, so a failure here
                                // leaves the Segments and Elbows entries already added.
                                RoutingPreferenceRuleGroupType gt = RoutingPreferenceRuleGroupType.Junctions;

                                RoutingPreference routingPreference = new RoutingPreference();
                                routingPreference.RuleGroupType = (int) gt;
                                routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();

                                for(int i = 0, iCount = rpm.GetNumberOfRules(gt); i != iCount; ++i) {
                                    ElementId mepId = rpm.GetRule(gt, i).MEPPartId;
                                    Element element = context.doc.GetElement(mepId);

                                    if(element is FamilySymbol familySymbol) {
                                        routingPreference.FamilyPlusTypes.Add(new FamilyPlusType() {
                                            FamilyName = familySymbol.FamilyName,
                                            TypeName = familySymbol.Name
                                        });
                                    } else {
                                        if(element != null) {
                                            AppMain.LoggerShow(element.GetType().Name.ToString());
                                        }
                                    }
                                }

                                conductorType.Preferences.Add(routingPreference);
                            } catch(Exception e) {
                                AppMain.LoggerShow(e.ToString());
                            }

                            try {
                                // Crosses, read with the same rule loop and FamilySymbol filter.
                                RoutingPreferenceRuleGroupType gt = RoutingPreferenceRuleGroupType.Crosses;

                                RoutingPreference routingPreference = new RoutingPreference();
                                routingPreference.RuleGroupType = (int) gt;
                                routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();

                                for(int i = 0, iCount = rpm.GetNumberOfRules(gt); i != iCount; ++i) {
                                    ElementId mepId = rpm.GetRule(gt, i).MEPPartId;
                                    Element element = context.doc.GetElement(mepId);

                                    if(element is FamilySymbol familySymbol) {
                                        routingPreference.FamilyPlusTypes.Add(new FamilyPlusType() {
                                            FamilyName = familySymbol.FamilyName,
                                            TypeName = familySymbol.Name
                                        });
                                    } else {
                                        if(element != null) {
                                            AppMain.LoggerShow(element.GetType().Name.ToString());
                                        }
                                    }
                                }

                                conductorType.Preferences.Add(routingPreference);
                            } catch(Exception e) {
                                AppMain.LoggerShow(e.ToString());
                            }

                            try {
                                // Transitions, read with the same rule loop and FamilySymbol
                                // filter.
                                RoutingPreferenceRuleGroupType gt = RoutingPreferenceRuleGroupType.Transitions;

                                RoutingPreference routingPreference = new RoutingPreference();
                                routingPreference.RuleGroupType = (int) gt;
                                routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();

                                for(int i = 0, iCount = rpm.GetNumberOfRules(gt); i != iCount; ++i) {
                                    ElementId mepId = rpm.GetRule(gt, i).MEPPartId;
                                    Element element = context.doc.GetElement(mepId);

                                    if(element is FamilySymbol familySymbol) {
                                        routingPreference.FamilyPlusTypes.Add(new FamilyPlusType() {
                                            FamilyName = familySymbol.FamilyName,
                                            TypeName = familySymbol.Name
                                        });
                                    } else {
                                        if(element != null) {
                                            AppMain.LoggerShow(element.GetType().Name.ToString());
                                        }
                                    }
                                }

                                conductorType.Preferences.Add(routingPreference);
                            } catch(Exception e) {
                                AppMain.LoggerShow(e.ToString());
                            }

                            try {
                                // Unions, read with the same rule loop and FamilySymbol filter.
                                RoutingPreferenceRuleGroupType gt = RoutingPreferenceRuleGroupType.Unions;

                                RoutingPreference routingPreference = new RoutingPreference();
                                routingPreference.RuleGroupType = (int) gt;
                                routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();

                                for(int i = 0, iCount = rpm.GetNumberOfRules(gt); i != iCount; ++i) {
                                    ElementId mepId = rpm.GetRule(gt, i).MEPPartId;
                                    Element element = context.doc.GetElement(mepId);

                                    if(element is FamilySymbol familySymbol) {
                                        routingPreference.FamilyPlusTypes.Add(new FamilyPlusType() {
                                            FamilyName = familySymbol.FamilyName,
                                            TypeName = familySymbol.Name
                                        });
                                    } else {
                                        if(element != null) {
                                            AppMain.LoggerShow(element.GetType().Name.ToString());
                                        }
                                    }
                                }

                                conductorType.Preferences.Add(routingPreference);
                            } catch(Exception e) {
                                AppMain.LoggerShow(e.ToString());
                            }

                            try {
                                // MechanicalJoints, read with the same rule loop and FamilySymbol
                                // filter.
                                RoutingPreferenceRuleGroupType gt = RoutingPreferenceRuleGroupType.MechanicalJoints;

                                RoutingPreference routingPreference = new RoutingPreference();
                                routingPreference.RuleGroupType = (int) gt;
                                routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();

                                for(int i = 0, iCount = rpm.GetNumberOfRules(gt); i != iCount; ++i) {
                                    ElementId mepId = rpm.GetRule(gt, i).MEPPartId;
                                    Element element = context.doc.GetElement(mepId);

                                    if(element is FamilySymbol familySymbol) {
                                        routingPreference.FamilyPlusTypes.Add(new FamilyPlusType() {
                                            FamilyName = familySymbol.FamilyName,
                                            TypeName = familySymbol.Name
                                        });
                                    } else {
                                        if(element != null) {
                                            AppMain.LoggerShow(element.GetType().Name.ToString());
                                        }
                                    }
                                }

                                conductorType.Preferences.Add(routingPreference);
                            } catch(Exception e) {
                                AppMain.LoggerShow(e.ToString());
                            }

                            try {
                                // TransitionsRectangularToRound, read with the same rule loop and
                                // FamilySymbol filter.
                                RoutingPreferenceRuleGroupType gt = RoutingPreferenceRuleGroupType.TransitionsRectangularToRound;

                                RoutingPreference routingPreference = new RoutingPreference();
                                routingPreference.RuleGroupType = (int) gt;
                                routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();

                                for(int i = 0, iCount = rpm.GetNumberOfRules(gt); i != iCount; ++i) {
                                    ElementId mepId = rpm.GetRule(gt, i).MEPPartId;
                                    Element element = context.doc.GetElement(mepId);

                                    if(element is FamilySymbol familySymbol) {
                                        routingPreference.FamilyPlusTypes.Add(new FamilyPlusType() {
                                            FamilyName = familySymbol.FamilyName,
                                            TypeName = familySymbol.Name
                                        });
                                    } else {
                                        if(element != null) {
                                            AppMain.LoggerShow(element.GetType().Name.ToString());
                                        }
                                    }
                                }

                                conductorType.Preferences.Add(routingPreference);
                            } catch(Exception e) {
                                AppMain.LoggerShow(e.ToString());
                            }

                            try {
                                // TransitionsRectangularToOval, read with the same rule loop and
                                // FamilySymbol filter.
                                RoutingPreferenceRuleGroupType gt = RoutingPreferenceRuleGroupType.TransitionsRectangularToOval;

                                RoutingPreference routingPreference = new RoutingPreference();
                                routingPreference.RuleGroupType = (int) gt;
                                routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();

                                for(int i = 0, iCount = rpm.GetNumberOfRules(gt); i != iCount; ++i) {
                                    ElementId mepId = rpm.GetRule(gt, i).MEPPartId;
                                    Element element = context.doc.GetElement(mepId);

                                    if(element is FamilySymbol familySymbol) {
                                        routingPreference.FamilyPlusTypes.Add(new FamilyPlusType() {
                                            FamilyName = familySymbol.FamilyName,
                                            TypeName = familySymbol.Name
                                        });
                                    } else {
                                        if(element != null) {
                                            AppMain.LoggerShow(element.GetType().Name.ToString());
                                        }
                                    }
                                }

                                conductorType.Preferences.Add(routingPreference);
                            } catch(Exception e) {
                                AppMain.LoggerShow(e.ToString());
                            }

                            try {
                                // TransitionsOvalToRound, read with the same rule loop and
                                // FamilySymbol filter.
                                RoutingPreferenceRuleGroupType gt = RoutingPreferenceRuleGroupType.TransitionsOvalToRound;

                                RoutingPreference routingPreference = new RoutingPreference();
                                routingPreference.RuleGroupType = (int) gt;
                                routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();

                                for(int i = 0, iCount = rpm.GetNumberOfRules(gt); i != iCount; ++i) {
                                    ElementId mepId = rpm.GetRule(gt, i).MEPPartId;
                                    Element element = context.doc.GetElement(mepId);

                                    if(element is FamilySymbol familySymbol) {
                                        routingPreference.FamilyPlusTypes.Add(new FamilyPlusType() {
                                            FamilyName = familySymbol.FamilyName,
                                            TypeName = familySymbol.Name
                                        });
                                    } else {
                                        if(element != null) {
                                            AppMain.LoggerShow(element.GetType().Name.ToString());
                                        }
                                    }
                                }

                                conductorType.Preferences.Add(routingPreference);
                            } catch(Exception e) {
                                AppMain.LoggerShow(e.ToString());
                            }

                            try {
                                // This block reads the same group as the one before it. When both
                                // succeed, Preferences holds two entries with the same
                                // RuleGroupType and the same family-and-type list.
                                RoutingPreferenceRuleGroupType gt = RoutingPreferenceRuleGroupType.TransitionsOvalToRound;

                                RoutingPreference routingPreference = new RoutingPreference();
                                routingPreference.RuleGroupType = (int) gt;
                                routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();

                                for(int i = 0, iCount = rpm.GetNumberOfRules(gt); i != iCount; ++i) {
                                    ElementId mepId = rpm.GetRule(gt, i).MEPPartId;
                                    Element element = context.doc.GetElement(mepId);

                                    if(element is FamilySymbol familySymbol) {
                                        routingPreference.FamilyPlusTypes.Add(new FamilyPlusType() {
                                            FamilyName = familySymbol.FamilyName,
                                            TypeName = familySymbol.Name
                                        });
                                    } else {
                                        if(element != null) {
                                            AppMain.LoggerShow(element.GetType().Name.ToString());
                                        }
                                    }
                                }

                                conductorType.Preferences.Add(routingPreference);
                            } catch(Exception e) {
                                AppMain.LoggerShow(e.ToString());
                            }

                            try {
                                // Caps is the last group read. With every block succeeding,
                                // Preferences ends with eleven entries, Caps being the final one.
                                RoutingPreferenceRuleGroupType gt = RoutingPreferenceRuleGroupType.Caps;

                                RoutingPreference routingPreference = new RoutingPreference();
                                routingPreference.RuleGroupType = (int) gt;
                                routingPreference.FamilyPlusTypes = new List<FamilyPlusType>();

                                for(int i = 0, iCount = rpm.GetNumberOfRules(gt); i != iCount; ++i) {
                                    ElementId mepId = rpm.GetRule(gt, i).MEPPartId;
                                    Element element = context.doc.GetElement(mepId);

                                    if(element is FamilySymbol familySymbol) {
                                        routingPreference.FamilyPlusTypes.Add(new FamilyPlusType() {
                                            FamilyName = familySymbol.FamilyName,
                                            TypeName = familySymbol.Name
                                        });
                                    } else {
                                        if(element != null) {
                                            AppMain.LoggerShow(element.GetType().Name.ToString());
                                        }
                                    }
                                }

                                conductorType.Preferences.Add(routingPreference);
                            } catch(Exception e) {
                                AppMain.LoggerShow(e.ToString());
                            }

                            try {
                                // A failure while enumerating the parameters is caught here.
                                // Entries already added for this type are kept.
                                foreach(Autodesk.Revit.DB.Parameter p in type.Parameters) {
                                    // Parameters yielded as null are skipped before StorageType is
                                    // read from them.
                                    if(p == null) continue;

                                    StorageType parameterValueType = p.StorageType;

                                    // Only writable string parameters are considered. Numeric, id
                                    // and read-only values are never exported.
                                    if(parameterValueType == StorageType.String && !p.IsReadOnly) {
                                        try {
                                            // The definition name is what a reader of the JSON
                                            // sees as the key. Two parameters with the same name
                                            // would both be written as separate entries.
                                            ElementParameterAsString elementParameterAsString = new ElementParameterAsString() {
                                                Name = p.Definition.Name,
                                                ValueAsString = p.AsString()
                                            };

                                            // The entry is built before this check, but it is only
                                            // added when the value is non-empty. A parameter whose
                                            // AsString() returns null or "" is dropped from the
                                            // export entirely, not written with an empty value.
                                            if(string.IsNullOrEmpty(p.AsString())) continue;

                                            // Entries keep the order in which the type's
                                            // Parameters collection yields them.
                                            conductorType.ElementParametersAsString.Add(elementParameterAsString);
                                        } catch(Exception e) {
                                            // This inner catch covers a single parameter, so one
                                            // failing read drops only that entry and the loop
                                            // continues with the next parameter.
                                            AppMain.LoggerShow(e.ToString());
                                        }
                                    }
                                }
                            } catch(Exception e) {
                                // Reached only when enumerating the collection itself throws.
                                // Entries gathered before the failure stay in the record.
                                AppMain.LoggerShow(e.ToString());
                            }

                            // The type is added even when every rule group failed. In that case
                            // its Preferences list may be empty or short.
                            conductorTypes.Add(conductorType);
                        }
                    }
                }

                // The commit happens once, after every duct has been visited.
                t.Commit();
            }

            try {
                // Serialization runs after the transaction has closed. A write or serialization
                // error is logged, and the command still reports success.
                string json = JsonConvert.SerializeObject(conductorTypes);
                // Path.Combine with one argument returns that path unchanged. WriteAllText
                // replaces any existing file, and Encoding.UTF8 writes a byte-order mark before
                // the JSON. If the folder does not exist, the exception lands in the catch below
                // and no file is written.
                File.WriteAllText(Path.Combine(
                    "H:\\Veltetec\\Conductors\\conductors.json")
                    ?? "", json, Encoding.UTF8);
                // The full JSON text is also logged after writing, so it can be seen even without
                // opening the file.
                AppMain.LoggerShow(json);
            } catch(Exception e) {
                // The file is left untouched or partly written, depending on where the failure
                // happened. The log only shows the exception.
                AppMain.LoggerShow(e.ToString());
            }

            // The command returns Succeeded on every path that reaches here, including when the
            // export failed.
            return Result.Succeeded;
        }

        /// <summary>
        /// Logs the group name with its integer value, then a "family: type" line for each rule
        /// whose part is a FamilySymbol. Rules whose part is of another kind are skipped without a
        /// log.
        /// </summary>
        private static void LogRoutingPreferenceRules(RoutingPreferenceManager rpm, RoutingPreferenceRuleGroupType gt, ref DocumentContext context) {
            // The set is created before the rule loop.
            HashSet<double> diameters = new HashSet<double>();

            // Prints the group's enum name next to its integer value, the same integer the export
            // writes as RuleGroupType. This lets the two be matched up when reading the JSON.
            AppMain.LoggerShow($"{gt}: {(int) gt}");
            // The rule count is taken once at loop start, and indexes run from 0 up to but not
            // including it, as in the export blocks.
            for(int i = 0, iCount = rpm.GetNumberOfRules(gt); i != iCount; ++i) {
                ElementId mepId = rpm.GetRule(gt, i).MEPPartId;
                Element element = context.doc.GetElement(mepId);

                if(element is FamilySymbol familySymbol) {
                    // element.Name is read from the same object as familySymbol, so this prints
                    // the family name, a colon and the type name.
                    AppMain.LoggerShow($"{familySymbol.FamilyName}: {element.Name}");
                }
            }
        }

        /// <summary>
        /// Logs every writable string parameter of the element, including empty and null values.
        /// This differs from the export above, which drops them.
        /// </summary>
        internal static void LogStringParameters(Element element) {
            // Walks every parameter the element exposes and applies the same writable-string
            // filter as the export.
            foreach(Autodesk.Revit.DB.Parameter parameter in element.Parameters) {
                if(parameter == null) continue;

                StorageType parameterValueType = parameter.StorageType;

                // Numeric, id and read-only parameters are never printed, matching the export's
                // filter.
                if(parameterValueType == StorageType.String && !parameter.IsReadOnly) {
                    // A null value interpolates as an empty string, so a parameter named Mark with
                    // no value prints as "Mark: " with nothing after the colon.
                    AppMain.LoggerShow($"{parameter.Definition.Name}: {parameter.AsString()}");
                }
            }
        }
    }

    /// <summary>
    /// Uses the same transaction and regeneration attributes as the export command, but never opens
    /// a transaction.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(RegenerationOption.Manual)]
    public class ExCom_Gr_5_FZ : IExternalCommand {
        /// <summary>
        /// Only reads the active document. Nothing in the model is changed.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet) {
            //Получение объекта приложения Revit
            UIApplication uiapp = commandData.Application;
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            // Placeholder: shows the command's class name and changes nothing.
            System.Windows.MessageBox.Show("ExCom_Gr_5_FZ");
            // MessageBox.Show is modal, so Succeeded is returned only after the user closes the
            // dialog.
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// Same attributes and same message-box-only behaviour as the command above. Only the displayed
    /// text differs.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(RegenerationOption.Manual)]
    public class ExCom_Gr_3_RKZ_2 : IExternalCommand {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet) {
            //Получение объекта приложения Revit
            UIApplication uiapp = commandData.Application;
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            // Placeholder: shows the command's class name and changes nothing.
            System.Windows.MessageBox.Show("ExCom_Gr_3_RKZ_2");
            // Returned after the modal dialog is dismissed. No transaction is opened, so the
            // document is unchanged.
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// A third command with the same layout, showing its own class name.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    [Autodesk.Revit.Attributes.Regeneration(RegenerationOption.Manual)]
    public class ExCom_Gr_3_RKZ_1 : IExternalCommand {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet eSet) {
            //Получение объекта приложения Revit
            UIApplication uiapp = commandData.Application;
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            // Placeholder: shows the command's class name and changes nothing.
            System.Windows.MessageBox.Show("ExCom_Gr_3_RKZ_1");
            // Succeeded is returned once the dialog closes, with the model left as it was.
            return Result.Succeeded;
        }
    }
}
