/// <summary>
/// Holds one product class with its id, owning pack id and name, as read from product_class.
/// </summary>
public class ProductSortData {
    public ProductSortData() {
    }

    public ProductSortData(int id, int packId, string name) {
        this.id = id;
        this.pack_id = packId;
        this.name = name;
    }

    public int id { set; get; }
    public int pack_id { set; get; }
    public string name { set; get; }
}
