/*
 * Holds one province's display name and its numeric id, both set by the constructor.
 */
namespace testShell.Coment
{
    public class AreaModel
    {
        public AreaModel(string province, int provinceId)
        {
            Province = province;
            ProvinceId = provinceId;
        }

        public string Province { get; set; }
        public int ProvinceId { get; set; }
    }
}
