/*
 * Named material presets grouped as metals, gems, plastics and rubbers.
 */
namespace FantasticMesh
{
    /// <summary>
    /// Materials
    /// </summary>
    public enum Materials
    {
        /// <summary>
        /// Values are implicit ordinals from 0, so inserting a member shifts every later value.
        /// </summary>
        Brass,
        Bronze,
        Polished_Bronze,
        Chrome,
        Copper,
        Polished_Copper,
        Gold,
        Polished_Gold,
        Pewter,
        Silver,
        Polished_Silver,
        Emerald,
        Jade,
        Obsidian,
        Pearl,
        Ruby,
        Turquoise,
        Black_Plastic,
        Black_Rubber,
        Cyan_Plastic,
        Green_Plastic,
        Red_Plastic,
        White_Plastic,
        Yellow_Plastic,
        Cyan_Rubber,
        Green_Rubber,
        Red_Rubber,
        White_Rubber,
        Yellow_Rubber
    }
}
