namespace Zenroro.SchoolMetaverse.Engagement
{
    /// <summary>
    /// A sticker placed in the diary: its type (the sticker's index), local position, z rotation
    /// and uniform size, saved under placed_stickers.
    /// </summary>
    public class PlacedSticker
    {
        public int sticker_id { get; set; }
        public int sticker_type { get; set; }
        public float rotation { get; set; }
        public float x_pos { get; set; }
        public float y_pos { get; set; }
        public float z_pos { get; set; }
        public float size { get; set; }
    }
}
