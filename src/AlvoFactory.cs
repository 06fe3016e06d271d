/*
 * Keeps one shared pool of Alvo objects, created on the first getInstance call. getAlvo pops a
 * recycled instance, or creates one when the stack is empty. setAlvo pushes an instance back, with
 * its old field values, for later reuse.
 */
using System.Collections.Generic;

namespace ConsumidorIASWS
{
    class AlvoFactory
    {
        private static AlvoFactory alvoFactory;

        private Stack<Alvo> pilha;

        private AlvoFactory()
        {
            pilha = new Stack<Alvo>();
        }

        public static AlvoFactory getInstance()
        {
            if (alvoFactory == null)
                alvoFactory = new AlvoFactory();
            return alvoFactory;
        }

        public Alvo getAlvo()
        {
            if (pilha.Count == 0)
                return new Alvo();
            else
                return pilha.Pop();
        }

        public void setAlvo(Alvo alvo)
        {
            pilha.Push(alvo);
        }
    }
}
