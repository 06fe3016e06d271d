/*
 * Base for importers, each run on an XML string and a NumSeq string.
 */
namespace ConsumidorIASWS
{
    public abstract class Importador
    {
        public abstract void executar(string xml, string NumSeq);
    }
}
