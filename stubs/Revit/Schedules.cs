// Stand-in for Revit's schedules (Autodesk.Revit.DB): a schedule view of the document's elements, its fields and filters, and its table.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum SectionType { Body = 1 }

    public enum ScheduleFilterType { Equal = 0 }

    /// <summary>Lists, one row per element, the values of its fields; the body's first row holds the column headings.</summary>
    public partial class ViewSchedule : View
    {
        private ViewSchedule(ElementId categoryId) { Definition = new ScheduleDefinition(this, categoryId); }

        public ScheduleDefinition Definition { get; }

        /// <summary>The invalid id as the category makes a multi-category schedule.</summary>
        public static ViewSchedule CreateSchedule(Document document, ElementId categoryId) =>
            document.AddCreated(new ViewSchedule(categoryId) { Name = "Спецификация нескольких категорий" });

        public TableData GetTableData() => new TableData(this);

        public string GetCellText(SectionType sectionType, int row, int column)
        {
            ScheduleField field = Definition.GetField(column);
            if (row == 0) return field.ColumnHeading;
            return Definition.Rows()[row - 1].LookupParameter(field.GetName())?.AsValueString() ?? "";
        }
    }

    public partial class ScheduleDefinition
    {
        private readonly ViewSchedule schedule;
        private readonly ElementId categoryId;
        private readonly List<ScheduleField> fields = new List<ScheduleField>();
        private readonly List<ScheduleFilter> filters = new List<ScheduleFilter>();

        internal ScheduleDefinition(ViewSchedule schedule, ElementId categoryId) { this.schedule = schedule; this.categoryId = categoryId; }

        /// <summary>The elements of the schedule's categories, placed in the model (no types, no views).</summary>
        private IEnumerable<Element> Elements() =>
            schedule.Document!.Elements.Where(e => e is not ElementType && e.Category != null
                && (categoryId == ElementId.InvalidElementId || e.Category.Id == categoryId));

        /// <summary>The project and shared parameters that the elements of the schedule's categories carry.</summary>
        public IList<SchedulableField> GetSchedulableFields() =>
            Elements().SelectMany(e => e.NamedParameters).Select(p => p.Definition.Name).Distinct().Select(n => new SchedulableField(n)).ToList();

        public ScheduleField AddField(SchedulableField schedulableField)
        {
            schedule.Document!.CheckModifiable();
            var field = new ScheduleField(schedulableField.Name, new ScheduleFieldId(fields.Count));
            fields.Add(field);
            return field;
        }

        public int GetFieldCount() => fields.Count;
        public ScheduleField GetField(int index) => fields[index];

        public void AddFilter(ScheduleFilter filter)
        {
            schedule.Document!.CheckModifiable();
            filters.Add(filter);
        }

        /// <summary>The elements whose values pass every filter, in the order they were made.</summary>
        internal List<Element> Rows() =>
            Elements().Where(e => filters.All(f => e.LookupParameter(fields[f.FieldId.IntegerValue].GetName())?.AsValueString() == f.Value)).ToList();
    }

    public partial class SchedulableField
    {
        internal SchedulableField(string name) { Name = name; }
        internal string Name { get; }
        public string GetName(Document document) => Name;
    }

    public partial class ScheduleFieldId
    {
        internal ScheduleFieldId(int index) { IntegerValue = index; }
        public int IntegerValue { get; }
    }

    public partial class ScheduleField
    {
        private readonly string name;

        internal ScheduleField(string name, ScheduleFieldId fieldId) { this.name = name; FieldId = fieldId; ColumnHeading = name; }

        public ScheduleFieldId FieldId { get; }
        public string ColumnHeading { get; set; }
        /// <summary>The column's width in feet.</summary>
        public double GridColumnWidth { get; set; } = 1.0 / 12;
        public string GetName() => name;
    }

    public partial class ScheduleFilter
    {
        /// <summary>Equal is the only kind of filter: the field's value as shown must be the given text.</summary>
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, string value) { FieldId = fieldId; Value = value; }
        public ScheduleFieldId FieldId { get; }
        public string Value { get; }
    }

    public partial class TableData
    {
        private readonly ViewSchedule schedule;
        internal TableData(ViewSchedule schedule) { this.schedule = schedule; }
        public TableSectionData GetSectionData(SectionType sectionType) => new TableSectionData(schedule, sectionType);
    }

    public partial class TableSectionData
    {
        private readonly ViewSchedule schedule;

        /// <summary>The body: the row of headings, then one row per element.</summary>
        internal TableSectionData(ViewSchedule schedule, SectionType sectionType) { this.schedule = schedule; }

        public int NumberOfRows => 1 + schedule.Definition.Rows().Count;
        public int NumberOfColumns => schedule.Definition.GetFieldCount();
        public double GetColumnWidth(int column) => schedule.Definition.GetField(column).GridColumnWidth;
    }
}
