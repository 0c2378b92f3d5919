namespace Repository.Models.ViewModels
{
    /// <summary>
    /// Fixed home groups; the number is the group's sort order.
    /// </summary>
    public enum Group
    {
        ActiveConsultations = 0,
        Profile = 1,
        Screening = 2,
        Consultation = 3,
        Settings = 4
    }

    /// <summary>
    /// Header of a group of home tiles, ordered by SortOrder.
    /// </summary>
    public class HomeItemGroup
    {
        public HomeItemGroup(int sortOrder, string name)
        {
            SortOrder = sortOrder;
            Name = name;
        }

        public HomeItemGroup(Group group, string name) : this((int)group, name)
        {
        }

        public int SortOrder { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
