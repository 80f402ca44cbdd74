using System;
using System.ComponentModel;
using System.Data;
using ZALNOMEX.LightOne.Data;

namespace ZALNOMEX.LightOne
{
    /// <summary>
    /// Abstrai o Lazy.
    /// </summary>
    public abstract class Lazy
    {
        public abstract Type Type { get; }

        public abstract void Set(Guid id);

        /// <summary>
        /// Verifica se o tipo é <code>lazy</code> ou não.
        /// </summary>
        /// <param name="type">Tipo a ser verificado.</param>
        /// <returns>Retorna true caso o tipo seja lazy</returns>
        public static bool IsLazy(Type type)
        {
            return type.IsSubclassOf(typeof(Lazy));
        }

        internal static bool IsILazy(Type type)
        {
            return type.GetInterface(typeof(ILazy).FullName) != null;
        }
    }

    /// <summary>
    /// Classe que busca o objeto. 
    /// Simula o <c>Lazy Loading</c>.
    /// </summary>
    /// <typeparam name="T">
    /// O tipo do objeto, que será buscado (<code>type of Mysite.Sales.Teste</code>).
    /// </typeparam>
    [DefaultProperty("Value")]
    public sealed class Lazy<T> : Lazy, ILazy
        where T : MyObject
    {
        private Guid id;
        private T value;

        /// <summary>
        /// Evento que acontece depois de carregar o <c>Lazy</c>.
        /// </summary>
        public event TransactionHandler Loaded;

        /// <summary>
        /// Evento que acontece antes de carregar o <c>Lazy</c>.
        /// </summary>
        public event TransactionHandler Loading;

        /// <summary>
        /// Type da classe
        /// </summary>
        public override Type Type
        {
            get { return typeof(T); }
        }

        /// <summary>
        /// Retorna o objeto respectivo.
        /// O objeto respectivo é recudiretamente do banco de dados
        /// caso ele não exista temporáriamente até então na aplicação.
        /// </summary>
        /// <returns>Objeto respectivo.</returns>
        public T Value
        {
            get
            {
                if (this.id != Guid.Empty)
                    Load();

                return this.value;
            }
        }

        /// <summary>
        /// Retorna o Guid do objeto respectivo.
        /// </summary>
        /// <returns>Guid do objeto respectivo</returns>
        public Guid Id
        {
            get
            {
                if (this.value != null)
                    return value.Id;
                else
                    return this.id;
            }
        }

        /// <summary>
        /// Construtor vazio.
        /// </summary>
        public Lazy()
        {
        }

        /// <summary>
        /// Construtor.
        /// Inicializa uma instância da classe Lazy com um objeto do tipo T.
        /// </summary>
        /// <param name="value">O objeto do tipo T.</param>
        public Lazy(T value)
        {
            this.value = value;
            this.id = Guid.Empty;
        }

        /// <summary>
        /// Construtor.
        /// Inicializa uma instância da classe Lazy através do Guid do respectivo objeto do tipo T.
        /// </summary>
        /// <param name="id">GUID do objeto do tipo T.</param>
        public Lazy(Guid id)
        {
            this.value = default(T);
            this.id = id;
        }

        /// <summary>
        /// Estabelece um objeto T a instância da classe Lazy.
        /// </summary>
        /// <param name="value">O objeto do tipo T.</param>
        public void Set(T value)
        {
            this.value = value;
            this.id = Guid.Empty;
        }

        /// <summary>
        /// Estabelece um Guid de objeto T a instância da classe Lazy.
        /// </summary>
        /// <param name="id">Guid do objeto do Tipo T.</param>
        public override void Set(System.Guid id)
        {
            this.id = id;
            value = default(T);
        }

        /// <summary>
        /// Carrega o Lazy.
        /// </summary>
        public void Load()
        {
            using (ZALNOMEX.LightOne.Data.DBEngine engine = ZALNOMEX.LightOne.Data.DBEngine.GetInstance())
            {
                using (IDbTransaction trx = engine.BeginTransaction())
                {
                    try
                    {
                        Load(trx);
                        trx.Commit();
                    }
                    catch (Exception e)
                    {
                        trx.Rollback();
                        throw e;
                    }
                }
            }
        }

        /// <summary>
        /// Carrega o Lazy.
        /// </summary>
        /// <param name="trx">Transação.</param>
        public void Load(IDbTransaction trx)
        {
            if (Loading != null)
                Loading(trx);

            this.Set(MyObject<T>.FindById(trx, this.id));

            if (Loaded != null)
                Loaded(trx);
        }

        #region Implicit operators
        [Obsolete("invalid in this context", true)]
        void ILazy.Set(MyObject value)
        {
            throw new NotSupportedException("invalid in this context");
        }

        MyObject ILazy.Value
        {
            get { return value; }
        }

        /// <summary>
        /// Método para conversão implícita
        /// automaticamente em tempo de execução
        /// de objeto do tipo <code>Lazy T</code> 
        /// para do tipo <code>T</code>.
        /// </summary>
        /// <param name="source">Objeto do qual será feita a conversão</param>
        /// <returns>Valor de retorna do <code>Value</code>de <code>source</code></returns>
        public static implicit operator T(Lazy<T> source)
        {
            return source.Value;
        }

        /// <summary>
        /// Método para conversão implícita
        /// automaticamente em tempo de execução
        /// de objeto do tipo <code>T</code>
        /// para do tipo <code>Lazy T</code>.
        /// </summary>
        /// <param name="source">Objeto do qual será feita a conversão</param>
        /// <returns>Novo objeto instanciado de <code>Lazy T</code> com valor <code>source</code></returns>
        public static implicit operator Lazy<T>(T source)
        {
            return new Lazy<T>(source);
        }
        #endregion
    }
}
