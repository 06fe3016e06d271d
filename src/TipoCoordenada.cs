/*
 * Enum naming the two coordinate kinds, latitude and longitude.
 */
namespace ConsumidorIASWS
{
    public enum TipoCoordenada{
        latitude,
        longitude
    }
}
