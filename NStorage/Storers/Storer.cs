using System;

namespace NStorage.Storers
{
    /// <summary>
    /// Classe usada para criar objectos para serem
    /// serializadas e utilizados no NODF
    /// </summary>
    public abstract class Storer
    {
        /// <summary>
        /// Invocado para atualizar o Storer
        /// a partir de um objecto em memória
        /// </summary>
        /// <param name="wrapped">Objecto que queremos que um storer saiba guardar</param>
        protected abstract void FromObject(Object wrapped);
        /// <summary>
        /// Transfere as informações necessárias e possíveis para o objecto
        /// </summary>
        /// <param name="wrapped">Objecto que iremos transferir informações</param>
        /// <returns>Objecto passado na propriedade wrapped</returns>
        public abstract void ToObject(ref Object wrapped);
        /// <summary>
        /// Construtor base para a criação de um Storer
        /// </summary>
        public Storer(Object stored) 
        {
            // Virtual call from the base constructor: the derived FromObject runs before the
            // derived constructor body, so it must not rely on fields that body assigns.
            this.FromObject(stored);
        }

        /// <summary>
        /// Leaves the storer unfilled; FromObject is never called on this path.
        /// </summary>
        public Storer()
        {
        }
    }

    /// <summary>
    /// Todas as classes que permitem instânciar um objecto
    /// de armazenamento para tratar de um objecto que não pode
    /// ser diretamente tratado pelo Storer apenas por falta de invocação.
    /// </summary>
    public abstract class StorerReg
    {
        private Type _stored;
        private Type data;

        /// <summary>
        /// Método Abstracto do tipo de onde será necessário partir para 
        /// criar um novo objecto em memória
        /// </summary>
        /// <returns>O tipo de onde será obtido um valor</returns>
        protected abstract Type GetStoredClass();

        /// <summary>
        /// Método abstracto do Tipo do Objecto recuperado do ficheiro
        /// </summary>
        /// <returns>O tipo do objecto que serviu a criação do documento</returns>
        protected abstract Type GetDataClass();

        public StorerReg()
        {
            // Both abstract methods are called once here, before any derived constructor body
            // runs, so their results must not depend on derived state; they are cached for the
            // instance's lifetime.
            this._stored = this.GetStoredClass();
            this.data = this.GetDataClass();
        }
        
        /// <summary>
        /// O Tipo de onde será guardado a informação
        /// </summary>
        public Type StoredClass
        {
            get { return this._stored; }
        }
        public Type DataClass
        {
            get { return this.data; }
        }
    }
}
