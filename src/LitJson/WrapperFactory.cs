/*
 * Delegate type that creates a new IJsonWrapper instance.
 */
namespace LitJson
{
    public delegate IJsonWrapper WrapperFactory ();
}
