/*
 * Contract SaveManager looks for on scene MonoBehaviours, skipping any whose SerializationEnabled
 * returns false.
 */
namespace MiraRo.Serialization
{
    public interface ISerializable
    {
        public void Save(DataContainer data);
        public void Load(DataContainer data);
        public bool SerializationEnabled => true;
    }
}
