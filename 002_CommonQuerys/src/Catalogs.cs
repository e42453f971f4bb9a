/*
 * Plain catalog rows with no logic: the single-text types name a unit or a place inside Producto
 * and DatosFiscales, and the two Contpaq types are what listarEmpresas and listaConceptos of
 * IFacturaService return.
 */
namespace Common.Catalogs
{
    public class Unidad
    {
        public string unidad { get; set; }
    }

    public class Pais
    {
        public string descripcion { get; set; }
    }

    public class Estado
    {
        public string descripcion { get; set; }
    }

    public class Ciudad
    {
        public string descripcion { get; set; }
    }

    public class Municipio
    {
        public string descripcion { get; set; }
    }

    public class CatalogoEmpresasContpaq
    {
        public int idEmpresa { get; set; }
        public string empresa { get; set; }
        public string ruta { get; set; }
    }

    public class CatalogoConceptosContpaq
    {
        public string codigoConcepto { get; set; }
        public string descripcionConcepto { get; set; }
    }
}
