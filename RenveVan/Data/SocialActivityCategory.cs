/*
 * SocialActivityCategory is a category record with an id, a name and a group label.
 */
namespace RenveVan.Data
{
    public class SocialActivityCategory
    {
        public int Id { get; set; }
        
        public string Name { get; set; }
        
        public string Group { get; set; }
    }
}
