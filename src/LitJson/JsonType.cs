/*
 * Kinds of value a JSON node can hold, with None meaning no kind is set.
 */
namespace LitJson
{
    public enum JsonType {
        None,

        Object,
        Array,
        String,
        Int,
        Long,
        Single,
        Double,
        Boolean
    }
}
