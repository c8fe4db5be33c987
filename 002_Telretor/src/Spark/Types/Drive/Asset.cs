/*
 * Describes one entry of AssetQueryResponse.assets, with counters, flags, artist details, a price
 * and a nested ExtendedData object.
 */
namespace Spark.Types.Drive
{
    public class Asset
    {
        public Asset() { }

        public bool is_featured { get; set;}
        public int comment_count { get; set;}
        public string member_small_avatar { get; set;}
        public string asset_name { get; set;}
        public string thumb_path_prefix { get; set;}
        public bool is_online_viewer_available { get; set;}
        public bool is_member_favorite { get; set;}
        public int favorite_count { get; set;}
        public int view_count { get; set;}
        public int progress_status { get; set;}
        public int referenced_assets_count { get; set;}
        public int referenced_by_count { get; set;}
        public string referenced_asset_thumb { get; set;}
        /// <summary>
        /// Dates are kept as raw strings and nothing here parses them, so any comparison or sorting
        /// must parse them first.
        /// </summary>
        public string date_submitted { get; set;}
        public string date_modified { get; set;}
        /// <summary>
        /// This is a nested object that stays null until assigned, so check it before reading its
        /// file lists.
        /// </summary>
        public ExtendedData extended_data { get; set;}
        public string artist_name { get; set;}
        public string asset_image { get; set;}
        public string format_name_long { get; set;}
        public string seo_template { get; set;}
        /// <summary>
        /// current_page and current_result are long, while the other counters are int.
        /// </summary>
        public long current_page { get; set;}
        public string asset_ext_name { get; set;}
        public string model_type { get; set;}
        /// <summary>
        /// This is an int, so sizes above 2,147,483,647 bytes can't be held here, unlike
        /// Source.size, which is a long.
        /// </summary>
        public int file_size { get; set;}
        public int download_count { get; set;}
        public string format_name_short { get; set;}
        public bool is_gallery_asset { get; set;}
        public string artist_avatar { get; set;}
        public int artist_id { get; set;}
        public int media_type_id { get; set;}
        public long current_result { get; set;}
        public bool mesh { get; set;}
        public string associated_file_directory_path { get; set;}
        public int asset_id { get; set;}
        /// <summary>
        /// The price is a double, so values such as 0.1 are stored approximately. Round before you
        /// display or compare it.
        /// </summary>
        public double total_price { get; set;}
        public int shop_id { get; set;}
        public bool is_for_sale { get; set;}
        public int software { get; set;}
        public bool is_mature { get; set;}
        public string app_featured_date { get; set;}
        public string featured_date { get; set;}
        public bool is_app_featured { get; set;}
    }
}
