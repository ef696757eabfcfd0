using System;

namespace NStorage
{
    #region Attributes

    /// <summary>Classe base para objetos Atributos</summary>
    public abstract class Attributes
    {
        protected Attributes() { }
    }

    /// <summary>Atributos de Formato</summary>
    public class FormatAttributes : Attributes
    {
        /// <summary>
        /// One shared instance, and its setters are public. Changing DefaultFormat changes it for
        /// every user.
        /// </summary>
        private static FormatAttributes _defaultFormat;

        /// <summary>Objectos de formato no format</summary>
        public String Format { get; set; }
        /// <summary>Versão do objecto no formato version</summary>
        public String Version { get; set; }

        /// <summary>Construtor vazio em exclusivo para o serializador</summary>
        public FormatAttributes() { }

        /// <summary>Constructor dos atributos de formato</summary>
        public FormatAttributes(String format, String version)
        {
            this.Format = format;
            this.Version = version;
        }

        static FormatAttributes()
        {
            _defaultFormat = new FormatAttributes("NODF", "1.0");
        }

        public static FormatAttributes DefaultFormat
        {
            get
            {
                return _defaultFormat;
            }
        }
    }

    /// <summary>Informações importantes do documento</summary>
    public class InformationAttributes : Attributes
    {
        /// <summary>Object Raiz</summary>
        public String Root { get; set; }
        /// <summary>Número de Tipos</summary>
        public UInt64 Types { get; set; }
        /// <summary>Número de objectos no ficheiro</summary>
        public UInt64 Objects { get; set; }

        public InformationAttributes()
        {
        }

        /// <summary>Constructor dos objectos de informacao</summary>
        public InformationAttributes(String rootName, UInt64 objects, UInt64 types)
        {
            this.Root = rootName;
            this.Objects = objects;
            this.Types = types;
        }
    }

    #endregion


}
