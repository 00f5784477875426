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
                // Any type not listed, including ones added later, falls into Other.
                default: return ItemCategory.Other;
            }
        }
    }
}
