/*
 * Supplies fixed sample data for the TelerikSample component: a label-to-theme-color map,
 * breadcrumb items and a category list. ShowNotifications in the other half of this partial class
 * enumerates ThemeColors, using each key as notification text and each value as the theme color.
 * The breadcrumb and category collections are getter-only, so each component instance builds them
 * once and keeps them.
 */
namespace ZenmeLin.BlazorWasm.Features.Admin.UISamples.TelerikSample;

public partial class TelerikSample
{
    /// <summary>
    /// Ten entries here produce ten notifications on first render.
    /// </summary>
    public Dictionary<string, string> ThemeColors { get; set; } = new()
    {
        { "Primary", "primary" },
        { "Secondary", "secondary" },
        { "Tertiary", "tertiary" },
        { "Success", "success" },
        { "Info", "info" },
        { "Warning", "warning" },
        { "Error", "error" },
        { "Dark", "dark" },
        { "Light", "light" },
        { "Inverse", "inverse" },
    };

    /// <summary>
    /// Anonymous objects typed as object; only the first item carries IconClass, the rest lack that
    /// property entirely.
    /// </summary>
    private IEnumerable<object> BreadcrumbData { get; } = new List<object> 
            {
                new { Text = "Home", Url = "Home", IconClass = "home" },
                new { Text = "Products", Url = "Products" },
                new { Text = "Computer Peripherals", Url = "Computer Peripherals" },
                new { Text = "Keyboards", Url = "Keyboards" },
                new { Text = "Gaming Keyboards", Url = "Gaming Keyboards" },
            };

    /// <summary>
    /// Eight entries, four with IsAwesome set to true.
    /// </summary>
    private IEnumerable<Category> Categories { get; } = new List<Category> {
        new Category(0, "Cat 0", true),
        new Category(1, "Cat 1", true),
        new Category(2, "Cat 2", false),
        new Category(3, "Cat 3", true),
        new Category(4, "Cat 4", false),
        new Category(5, "Cat 5", false),
        new Category(6, "Cat 6", false),
        new Category(7, "Cat 7", true)
    };

    public class Category
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsAwesome { get; set; }
        public Category(int id, string name, bool isAwesome)
        {
            Id = id;
            Name = name;
            IsAwesome = isAwesome;
        }
    }
}
