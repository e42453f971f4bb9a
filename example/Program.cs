/*
 * Example host of FacturaService: checks the connection to the configured company, then registers
 * or updates the product that its command line names, printing each status line and Respuesta.
 */
using System;
using System.Drawing;
using Common.Catalogs;
using Common.Contracts;
using Common.Entities;
using Common.Response;
using Domain.Service;

class Program : IOpenerFacturas
{
    static int Main(string[] args)
    {
        if (args.Length < 6)
        {
            Console.WriteLine("Uso: Ejemplo.exe <sistema> <idSucursal> <codigo> <descripcion> <unidad> <claveSat>");
            return 2;
        }
        var servicio = new FacturaService { sistema = args[0], idSucursal = long.Parse(args[1]), opener = new Program() };
        imprimir("ValidarConexion", servicio.ValidarConexion());
        var respuesta = servicio.GuardarProducto(new Producto { codigoInterno = args[2], descripcion = args[3], unidad = new Unidad { unidad = args[4] }, codigoFiscal = args[5] });
        imprimir("GuardarProducto", respuesta);
        return respuesta.Exito == 1 ? 0 : 1;
    }

    static void imprimir(string operacion, Respuesta respuesta)
    {
        Console.WriteLine($"{operacion}: Exito={respuesta.Exito} Mensage={respuesta.Mensage}");
    }

    public void cambiarTextoEstatus(string texto, Color colorFondo)
    {
        Console.WriteLine("  " + texto);
    }

    public void modificarControl(bool habilitar)
    {
    }

    public void validacionErrorEstadoInvalido(bool cambiar)
    {
    }
}
