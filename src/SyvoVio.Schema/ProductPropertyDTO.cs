/*
 * Name and value of one extra product attribute, for example "产地" with "山东".
 */
namespace SyvoVio.Schema
{
    public class ProductPropertyDTO
    {
        public string name { get; set; }
        public string value { get; set; }

        public ProductPropertyDTO(string name, string value)
        {
            this.name = name;
            this.value = value;
        }
    }
}
