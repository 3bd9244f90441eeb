namespace SolreTec.Common.Tools
{
    public static class CommonUtils
    {
        // The keys of a place's events and of its fields in Model
        public static string Event(int index, string name) => $"Event.{index}.{name}";
        public static string Field(int index, string name) => $"Field.{index}.{name}";
    }
}
