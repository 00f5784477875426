namespace MiraRo
{
    /// <summary>
    /// Maps item types to display and grouping categories.
    /// </summary>
    public static class ItemTypeExtensions
    {
        public static ItemCategory GetCategory(this ItemType type)
        {
            switch (type)
            {
                case ItemType.Gasoline: 
                    return ItemCategory.Ressource;
                case ItemType.Battery:
                case ItemType.Cable:
                case ItemType.Datacard:
                    return ItemCategory.Part;
                case ItemType.Debug: 
                    return ItemCategory.Debug;
                // Any other type whose value is a category's (Tool, Decoration...) falls into that
                // category; the rest, including ones added later, fall into Other.
                default: return System.Enum.IsDefined(typeof(ItemCategory), (int)type) ? (ItemCategory)type : ItemCategory.Other;
            }
        }
    }
}
