/*
 * A timed programme segment with its title, text and picture address.
 */
namespace Obnoria.Model
{
  public class Item : ItemBase
  {
    public string Title { get; set; }

    public string Text { get; set; }

    public string ImageUrl { get; set; }
  }
}
