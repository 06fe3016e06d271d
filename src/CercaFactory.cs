/*
 * Keeps one shared pool of Cerca objects, created on the first getInstance call. getCerca pops a
 * recycled instance, or creates one when the stack is empty. setCerca pushes an instance back,
 * with its old field values, for later reuse.
 */
using System.Collections.Generic;

namespace ConsumidorIASWS
{
    class CercaFactory
    {

        static CercaFactory cercaFactory = null;
        private Stack<Cerca> pilha;

        private CercaFactory()
        {
            pilha = new Stack<Cerca>();
        }        

        public static CercaFactory getInstance()
        {
            if (cercaFactory == null)
                cercaFactory = new CercaFactory();
            return cercaFactory;  
        }

        public Cerca getCerca()
        {
            if (pilha.Count == 0)
                return new Cerca();                
            else
                return pilha.Pop();  
        }

        public void setCerca(Cerca cerca)
        {
            pilha.Push(cerca);
        }
    }
}
