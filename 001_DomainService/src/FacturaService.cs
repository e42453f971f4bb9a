/*
 * Drives the Comercial SDK through one open–work–close cycle per public call. Configuration is
 * loaded for the current machine and branch, and the working directory switches to the SDK folder.
 * The session and company open, one job runs, and the finally block unlocks, closes and restores
 * the directory. Private helpers return an empty string on success or a numbered error text;
 * callers test it with Trim().Length and copy it into Respuesta.Mensage. Two static flags record
 * what is open so terminarProceso closes only that, and SdkResultado holds the latest SDK code.
 * Document progress is saved through the model classes between SDK steps, and status text goes to
 * the opener.
 */
using ContpaqiSdkComercial;
using Common.Catalogs;
using Common.Contpaqi;
using Common.Entities;
using Common.Objetos;
using Common.Response;
using Common.ValueObjects;
using Common.Views;
using Domain.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using Common.Contracts;

namespace Domain.Service
{

    /// <summary>
    /// The generation methods write CCANTPARCI "1" when metodoPago is the string "PUE" and "2" when
    /// it is "PPD", matching these values. Those methods compare the metodoPago string directly and
    /// do not read this enum.
    /// </summary>
    public enum METODO_PAGO
    {
        /*CANTIDAD DE PARCIALIDADES CPAR*/
        PUE = 1,
        PPD = 2
    }

    /// <summary>
    /// Cast to int and written to cTipoCatalogo when a client address is created. Only
    /// CLIENTES_PROVEEDORES is used inside this class.
    /// </summary>
    public enum TIPO_CATALOGO
    {
        CLIENTES_PROVEEDORES = 1,
        CLIENTES = 2,
        PROVEEDORES = 3
    }

    /// <summary>
    /// Cast to int into cTipoDireccion for new client addresses. Address creation in this class
    /// always uses DIRECCION_INICIALIZDA.
    /// </summary>
    public enum TIPO_DIRECCION
    {
        DIRECCION_INICIALIZDA = 1,
        DIRECCION_SUCURSAL_EMPRESA = 2,
        DIRECCION_EMBARQUE = 3,
    }

    public enum TIPO_BUSQUEDA_DOCUMENTO
    {
        BUSQUEDA_REGISTROS = 2,
        BUSQUEDA_DESCRIPCION_MOVIMIENTOS = 3
    }

    /// <summary>
    /// Implements both the invoicing service and the IOpenerFacturas status interface. Its own
    /// cambiarTextoEstatus only forwards to the opener property. The configuracion and SdkResultado
    /// fields are overwritten by every call, and the open flags are static, so all instances share
    /// the SDK state.
    /// </summary>
    public class FacturaService : IFacturaService, IOpenerFacturas
    {
        /// <summary>
        /// Working directory captured at construction. Every public entry point sets it back in
        /// finally, after the SDK calls have run from SdkRutaEjecutables.
        /// </summary>
        private string LibPath = "";
        /// <summary>
        /// Return code of the latest SDK call. Zero is treated as success throughout, and each step
        /// overwrites the code before testing it.
        /// </summary>
        private int SdkResultado;
        /// <summary>
        /// Static, so it is shared by every FacturaService instance. iniciarProceso and abrirSDK
        /// set it; terminarProceso and cerrarSDK clear it. terminarProceso reads it to decide
        /// whether fTerminaSDK must be called.
        /// </summary>
        private static bool sdkAbierto;
        /// <summary>
        /// Static like sdkAbierto and shared by all instances. terminarProceso calls fCierraEmpresa
        /// only while this is true, then clears it, so a second terminarProceso call skips the
        /// close.
        /// </summary>
        private static bool empresaAbierta = false;
        /// <summary>
        /// inicializar reloads this at the start of each public operation; it is null when loading
        /// threw. The control-factura paths replace it with the configuration carried by the
        /// request. All SDK folders, the serie, the concept code and the emitter password come from
        /// here.
        /// </summary>
        private ConfiguracionContpaqi configuracion;
        /// <summary>
        /// Supplies configuration and saves document progress. Its update calls return the
        /// Documento or null, and every caller in this class reports null as a failure.
        /// </summary>
        private CFDIComprobanteModelo cFDIComprobanteModelo = new CFDIComprobanteModelo();
        private ClienteModelo clienteModelo = new ClienteModelo();
        /// <summary>
        /// Queried for product existence, per-document product counts and stamp status. These
        /// checks run alongside the SDK to cross-check what was written there.
        /// </summary>
        private ReporteSqlModelo reporteSqlModelo = new ReporteSqlModelo();

        /// <summary>
        /// Native call that changes the process-wide current directory, so it affects every thread
        /// in the process. The service pairs each switch to SdkRutaEjecutables with a switch back
        /// to LibPath.
        /// </summary>
        [DllImport("KERNEL32", EntryPoint = "SetCurrentDirectory")]
        public static extern int SetCurrentDirectory(string pPtrDirActual);


        /// <summary>
        /// Passed with the machine name and idSucursal to obtenerConfiguracionContpaqi. It must be
        /// set before any public operation for the matching configuration to load.
        /// </summary>
        public string sistema
        {
            get;
            set;

        }
        public long idSucursal
        {
            get;
            set;
        }
        /// <summary>
        /// GenerarDocumento writes one audit line to this per invoice attempt, once the serie and
        /// folio are known.
        /// </summary>
        private AuditoriaModelo auditoriaModelo = new AuditoriaModelo();

        /// <summary>
        /// Optional status sink. When null, status messages are dropped and processing continues
        /// unchanged.
        /// </summary>
        public IOpenerFacturas opener
        {
            get;
            set;
        }
        /// <summary>
        /// Captures the directory in effect when the object is built, not when a method runs. The
        /// finally blocks restore this captured value even if the directory changes in between.
        /// </summary>
        public FacturaService()
        {
            LibPath = Directory.GetCurrentDirectory();
        }
        /// <summary>
        /// Looks up configuration by sistema, this machine's name and idSucursal. Any exception is
        /// swallowed and leaves configuracion null. ValidarConexion, iniciarProceso and
        /// obtenerSerieFolio each turn that null into an error message.
        /// </summary>
        private void inicializar()
        {
            try
            {
                configuracion = cFDIComprobanteModelo.obtenerConfiguracionContpaqi(sistema, Environment.MachineName, idSucursal);
            }
            catch
            {
                configuracion = null;
            }
        }
        /// <summary>
        /// Opens and closes the SDK and company only to report on each step. Every step runs even
        /// after an earlier one fails, and each fills its own bracketed slot. A clean run gives
        /// labels with empty results, such as "[Abrir SKD --&gt; ] - [Abrir EMPRESA --&gt; ] -
        /// ...". Exito is never set here, so callers must read Mensage.
        /// </summary>
        public Respuesta ValidarConexion()
        {
            inicializar();
            Respuesta respuesta = new Respuesta();
            try
            {
                if (configuracion == null)
                {
                    respuesta.Mensage = "Los datos de configuración no se han cargado";
                    return respuesta;
                }

                // The SDK calls below run from the executables folder; finally switches back to
                // LibPath whatever happens.
                SetCurrentDirectory(configuracion.SdkRutaEjecutables);
                respuesta.Mensage += "[Abrir SKD --> " + abrirSDK() + "] - ";
                respuesta.Mensage += "[Abrir EMPRESA --> " + abrirEmpresa() + "] - ";
                respuesta.Mensage += "[Cerrar Empresa EMPRESA --> " + cerrarEmpresa() + "] - ";
                respuesta.Mensage += "[Cerrar SKD --> " + cerrarSDK() + "] - ";
            }
            catch (Exception ex)
            {
                respuesta.Mensage = respuesta.Mensage + " " + ex.Message + " - " + ex.InnerException + "\n Ruta SDK: " + configuracion.SdkRutaEjecutables + "\n Error " + ex.StackTrace;
            }
            finally
            {
                // Unlocks any document the SDK may hold. desbloqueaDocumento swallows exceptions,
                // so it cannot replace the message built above.
                desbloqueaDocumento();
                SetCurrentDirectory(LibPath);
            }

            return respuesta;
        }

        /// <summary>
        /// Needs an open SDK session and company, since it neither opens nor closes them. Returns
        /// the product's CNOMBREPRODUCTO, or an empty string for any non-zero search result.
        /// </summary>
        public string buscarProducto(string codigo)
        {

            StringBuilder sValor = new StringBuilder(255);

            SdkResultado = ComercialSdk.fBuscaProducto(codigo);
            if (SdkResultado != 0) return "";
            ComercialSdk.fLeeDatoProducto("CNOMBREPRODUCTO", sValor, 255);
            return sValor.ToString();
        }

        /// <summary>
        /// Uses the configuracion field and does not change the directory, unlike the overload that
        /// takes a configuration. The flag is cleared first, so a failed name selection leaves
        /// sdkAbierto false and terminarProceso skips fTerminaSDK.
        /// </summary>
        public string abrirSDK()
        {
            sdkAbierto = false;
            // Success is judged only by the return code of fSetNombrePAQ on the next line.
            ComercialSdk.fInicioSesionSDK(configuracion.SdkUsuario, configuracion.SdkClave);
            SdkResultado = ComercialSdk.fSetNombrePAQ(configuracion.SdkSistema);
            if (SdkResultado != 0)
            {
                return "Error al abrir el SDK " + errorSDK(SdkResultado);
            }
            sdkAbierto = true;
            return "";
        }
        /// <summary>
        /// Builds the text for an SDK code. The builder starts with the number, and fError is asked
        /// to fill it with up to 512 characters only when the code is non-zero. So errorSDK(0)
        /// yields just "0".
        /// </summary>
        private string errorSDK(int SdkError)
        {
            StringBuilder cadMensaje = new StringBuilder(512);
            cadMensaje.Append(SdkError.ToString());
            if (SdkError != 0)
                ComercialSdk.fError(SdkError, cadMensaje, 512);
            return cadMensaje.ToString();
        }
        /// <summary>
        /// Opens the company at SdkRutaEmpresa. empresaAbierta becomes true only on success, so
        /// terminarProceso never tries to close a company that failed to open here.
        /// </summary>
        public string abrirEmpresa()
        {
            empresaAbierta = false;
            SdkResultado = ComercialSdk.fAbreEmpresa(configuracion.SdkRutaEmpresa);
            if (SdkResultado != 0)
            {
                return "Error al abrir la Empresa " + errorSDK(SdkResultado);
            }
            empresaAbierta = true;
            return "";
        }


        /// <summary>
        /// Same cycle as the other entry points: open, register or update one product, close. The
        /// suffix shows where it failed: " 0001-A" for opening, " 0001-C" for closing, none for the
        /// product step, whose text carries its own GP code. Exito is 1 only when all three steps
        /// return empty strings.
        /// </summary>
        public Respuesta GuardarProducto(Producto producto)
        {
            inicializar();
            Respuesta respuesta = new Respuesta();
            try
            {
                string mensajeRespuesta = iniciarProceso();
                if (mensajeRespuesta.Trim().Length > 0)
                {
                    // Closes whatever iniciarProceso managed to open before returning; the flags
                    // decide what is actually closed.
                    terminarProceso();
                    respuesta.Mensage = mensajeRespuesta + " 0001-A";
                    return respuesta;
                }

                mensajeRespuesta = guardadoProducto(producto);
                if (mensajeRespuesta.Trim().Length > 0)
                {
                    respuesta.Mensage = mensajeRespuesta;
                    terminarProceso();
                    return respuesta;
                }

                mensajeRespuesta = terminarProceso();
                if (mensajeRespuesta.Trim().Length > 0)
                {
                    respuesta.Mensage = mensajeRespuesta + " 0001-C";
                    return respuesta;
                }
                respuesta.Exito = 1;
                respuesta.Mensage = "El producto se registró de manera correcta";
            }
            catch (Exception ex)
            {
                // Also catches exceptions from helpers, such as Int32.Parse of a unit ID. It
                // appends the message, inner exception, SDK path and stack trace to any message
                // already set, then closes what is still open.
                respuesta.Mensage = respuesta.Mensage + " " + ex.Message + " - " + ex.InnerException + "\n Ruta SDK: " + configuracion.SdkRutaEjecutables + "\n Error " + ex.StackTrace;
                terminarProceso();
            }
            finally
            {
                // finally only unlocks and restores the directory. Closing is left to the explicit
                // terminarProceso calls inside the try and the catch.
                desbloqueaDocumento();
                SetCurrentDirectory(LibPath);
            }

            return respuesta;
        }

        /// <summary>
        /// Updates an existing product. The unit code is first resolved to its numeric CIDUNIDAD,
        /// because CIDUNIDADBASE is then set with that ID rather than the code. Each failure
        /// returns a numbered GP code from 0005 to 0010.
        /// </summary>
        private string editarProducto(Producto producto)
        {
            string cCodigoProducto = producto.codigoInterno;
            string cNombreProducto = producto.descripcion;
            StringBuilder cValor = new StringBuilder(255);
            Int32 iIdUnidad = 0;
            SdkResultado = ComercialSdk.fBuscaUnidad(producto.unidad.unidad);
            if (SdkResultado != 0)
            {
                return "0005 - GP - Error al obtner la informacion de la unidad del producto " + errorSDK(SdkResultado);
            }
            SdkResultado = ComercialSdk.fLeeDatoUnidad("CIDUNIDAD", cValor, 255);
            if (SdkResultado != 0)
            {
                return "0006 - GP - Error al obtener el ID de la unidad " + errorSDK(SdkResultado);
            }
            // Int32.Parse throws on non-numeric text, and the exception reaches the public
            // method's catch. A parsed zero is rejected next as 0007.
            iIdUnidad = Int32.Parse(cValor.ToString());
            if (iIdUnidad == 0)
            {
                return "0007 - GP - Error al obtener el ID de la unidad (CERO) " + errorSDK(SdkResultado);
            }

            // Search comes before edit in every edit path of this class, so fEditaProducto acts on
            // the record just found.
            SdkResultado = ComercialSdk.fBuscaProducto(cCodigoProducto);
            if (SdkResultado != 0)
            {
                return "0008 - GP - Error al buscar el producto " + errorSDK(SdkResultado);

            }
            SdkResultado = ComercialSdk.fEditaProducto();
            if (SdkResultado != 0)
            {
                return "0009 - GP - Error al editar el producto " + errorSDK(SdkResultado);
            }
            SdkResultado = ComercialSdk.fSetDatoProducto("CNOMBREPRODUCTO", cNombreProducto);
            SdkResultado = ComercialSdk.fSetDatoProducto("CIDUNIDADBASE", iIdUnidad.ToString());
            SdkResultado = ComercialSdk.fSetDatoProducto("CCLAVESAT", producto.codigoFiscal);
            SdkResultado = ComercialSdk.fGuardaProducto();
            if (SdkResultado != 0)
            {
                return "0010 - GP - Error al guardar el producto " + errorSDK(SdkResultado);
            }
            return "";

        }
        /// <summary>
        /// Registers the product when fBuscaProducto returns non-zero; otherwise hands off to
        /// editarProducto. New products get stock control 1, product type 1 and today's date in
        /// MM/dd/yyyy. The SAT key is set afterwards through fSetDatoProducto, in an edit-and-save
        /// pass right after the insert.
        /// </summary>
        private string guardadoProducto(Producto producto)
        {
            tProducto SdkProducto = new tProducto();
            Int32 iIdProducto = 0;
            SdkProducto.cCodigoProducto = producto.codigoInterno;
            SdkProducto.cNombreProducto = producto.descripcion;
            SdkProducto.cCodigoUnidadBase = producto.unidad.unidad;
            SdkProducto.cControlExistencia = 1;
            SdkProducto.cTipoProducto = 1;
            SdkProducto.cFechaAltaProducto = DateTime.Today.ToString("MM/dd/yyyy");
            SdkResultado = ComercialSdk.fBuscaProducto(SdkProducto.cCodigoProducto);
            if (SdkResultado != 0)
            {
                // iIdProducto receives the new record's ID by ref. Nothing after this call reads
                // it.
                SdkResultado = ComercialSdk.fAltaProducto(ref iIdProducto, ref SdkProducto);
                if (SdkResultado != 0)
                {
                    return "0001 - GP - Error al dar de alta el producto " + errorSDK(SdkResultado);
                }
                SdkResultado = ComercialSdk.fEditaProducto();
                if (SdkResultado != 0)
                {
                    return "0002 - GP - Error al editar el producto " + errorSDK(SdkResultado);
                }
                SdkResultado = ComercialSdk.fSetDatoProducto("CCLAVESAT", producto.codigoFiscal);
                if (SdkResultado != 0)
                {
                    return "0003 - GP - Error al setear la clave sat al producto " + errorSDK(SdkResultado);
                }
                SdkResultado = ComercialSdk.fGuardaProducto();
                if (SdkResultado != 0)
                {
                    return "0004 - GP - Error al guardar el producto " + errorSDK(SdkResultado);
                }

            }
            else
            {
                return editarProducto(producto);
            }
            return "";
        }
        /// <summary>
        /// Always unlocks first, then closes the company and the SDK only if their flags are set,
        /// clearing each flag after the call. Errors are collected into the returned text, not
        /// thrown. The half-second sleep runs on every call. Paths that call this in the try and
        /// again in finally wait about one second; the second call finds both flags false and only
        /// unlocks.
        /// </summary>
        private string terminarProceso()
        {
            string mensajes = desbloqueaDocumento();

            if (empresaAbierta)
            {
                try
                {
                    // The return code of fCierraEmpresa is not examined; only an exception adds an
                    // error text.
                    ComercialSdk.fCierraEmpresa();
                    empresaAbierta = false;
                }
                catch
                {
                    mensajes = mensajes + " - " + "[Error al cerrar la Empresa]";
                }
            }
            if (sdkAbierto)
            {
                try
                {
                    ComercialSdk.fTerminaSDK();
                    sdkAbierto = false;
                }
                catch
                {
                    mensajes = mensajes + " - " + "[Error al cerrar el SDK]";
                }
            }
            Thread.Sleep(500);
            return mensajes;
        }

        /// <summary>
        /// Returns " - [Error al desbloquear el Documento]" only when the SDK call throws, and an
        /// empty string otherwise, because the SDK return code is ignored.
        /// </summary>
        public string desbloqueaDocumento()
        {
            string mensajes = "";
            try
            {
                ComercialSdk.fDesbloqueaDocumento();
            }
            catch
            {
                mensajes = mensajes + " - " + "[Error al desbloquear el Documento]";
            }
            return mensajes;
        }

        /// <summary>
        /// Opens the SDK session and the company for one operation and returns the accumulated
        /// error text. Callers treat any non-empty result as failure and then call terminarProceso.
        /// A failed fSetNombrePAQ does not stop the company open, so both messages can appear
        /// together.
        /// </summary>
        private string iniciarProceso()
        {
            string iInicia = "";
            if (configuracion == null)
            {
                return "Los datos de configuración no se han cargado";
            }


            // Every SDK call from here on runs from the executables folder until a public method
            // restores LibPath.
            SetCurrentDirectory(configuracion.SdkRutaEjecutables);

            sdkAbierto = false;
            try
            {
                cambiarTextoEstatus("Iniciando sesión en el SDK", Color.MediumSeaGreen);
                ComercialSdk.fInicioSesionSDK(configuracion.SdkUsuario, configuracion.SdkClave);
                SdkResultado = ComercialSdk.fSetNombrePAQ(configuracion.SdkSistema);
                if (SdkResultado != 0)
                {
                    iInicia = iInicia + "Error al abrir el SDK " + errorSDK(SdkResultado);
                }
            }
            catch (Exception ex)
            {
                // sdkAbierto stays false on this path, so terminarProceso will not call
                // fTerminaSDK.
                return "Error al iniciar sesión o al setear el sistema. " + ex.Message;
            }
            sdkAbierto = true;

            // The status line shows only the last segment of the company path, taken through
            // Path.GetFileName.
            cambiarTextoEstatus("Abriendo empresa " + Path.GetFileName(configuracion.SdkRutaEmpresa), Color.MediumSeaGreen);
            empresaAbierta = false;
            SdkResultado = ComercialSdk.fAbreEmpresa(configuracion.SdkRutaEmpresa);
            if (SdkResultado != 0)
            {
                iInicia = iInicia + "Error al abrir la Empresa " + errorSDK(SdkResultado);
            }
            empresaAbierta = true;
            return iInicia;
        }

        /// <summary>
        /// Same open–work–close cycle and message suffixes as GuardarProducto, with guardadoCliente
        /// as the work step.
        /// </summary>
        public Respuesta GuardarCliente(Cliente cliente)
        {
            inicializar();
            Respuesta respuesta = new Respuesta();
            try
            {
                string mensajeRespuesta = iniciarProceso();
                if (mensajeRespuesta.Trim().Length > 0)
                {
                    terminarProceso();
                    respuesta.Mensage = mensajeRespuesta + " 0001-A";
                    return respuesta;
                }

                mensajeRespuesta = guardadoCliente(cliente);
                if (mensajeRespuesta.Trim().Length > 0)
                {
                    respuesta.Mensage = mensajeRespuesta;
                    terminarProceso();
                    return respuesta;
                }

                mensajeRespuesta = terminarProceso();
                if (mensajeRespuesta.Trim().Length > 0)
                {
                    respuesta.Mensage = mensajeRespuesta + " 0001-C";
                    return respuesta;
                }
                respuesta.Exito = 1;
                respuesta.Mensage = "El cliente se registró de manera correcta";
            }
            catch (Exception ex)
            {
                respuesta.Mensage = respuesta.Mensage + " " + ex.Message + " - " + ex.InnerException + "\n Ruta SDK: " + configuracion.SdkRutaEjecutables + "\n Error " + ex.StackTrace;
                terminarProceso();
            }
            finally
            {
                desbloqueaDocumento();
                SetCurrentDirectory(LibPath);
            }

            return respuesta;
        }

        /// <summary>
        /// The client's SDK code is idDatosFiscales as text; for example, 57 becomes code "57", so
        /// one fiscal record always maps to one client. Missing clients are inserted with currency
        /// "Peso Mexicano" and client type 1, then editaCliente runs with vieneDeEditar false to
        /// set the remaining fields and the address. Found clients go straight to editaCliente with
        /// true.
        /// </summary>
        private string guardadoCliente(Cliente cliente)
        {
            tCteProv tDatosCliente = new tCteProv();
            int iIdCliente = 0;

            tDatosCliente.cCodigoCliente = cliente.datosFiscales.idDatosFiscales.ToString();
            tDatosCliente.cRazonSocial = cliente.datosFiscales.nombreRazonSocial;
            tDatosCliente.cRFC = cliente.datosFiscales.rfc;
            tDatosCliente.cNombreMoneda = "Peso Mexicano";
            tDatosCliente.cTipoCliente = 1;

            SdkResultado = ComercialSdk.fBuscaCteProv(tDatosCliente.cCodigoCliente);
            if (SdkResultado != 0)
            {
                SdkResultado = ComercialSdk.fAltaCteProv(ref iIdCliente, ref tDatosCliente);
                if (SdkResultado != 0)
                {
                    return "0001-G Error al guardar el Cliente " + errorSDK(SdkResultado);
                }
                else
                {
                    return editaCliente(cliente, false);
                }
            }
            else
            {
                return editaCliente(cliente, true);
            }
        }
        /// <summary>
        /// Writes name, RFC, tax regime, CFDI use and three email fields over the client found by
        /// code, saves, then updates the fiscal address. vieneDeEditar is passed through to decide
        /// whether an address may already exist.
        /// </summary>
        private string editaCliente(Cliente cliente, bool vieneDeEditar)
        {
            string cCodigoCliente = cliente.datosFiscales.idDatosFiscales.ToString();
            string cNombreCliente = cliente.datosFiscales.nombreRazonSocial;
            string cRFC = cliente.datosFiscales.rfc;
            SdkResultado = ComercialSdk.fBuscaCteProv(cCodigoCliente);
            if (SdkResultado != 0)
            {
                return "0006-G " + errorSDK(SdkResultado);
            }
            SdkResultado = ComercialSdk.fEditaCteProv();
            if (SdkResultado != 0)
            {
                return "0007-G " + errorSDK(SdkResultado);
            }
            SdkResultado = ComercialSdk.fSetDatoCteProv("CRAZONSOCIAL", cNombreCliente);
            SdkResultado = ComercialSdk.fSetDatoCteProv("CRFC", cRFC);
            SdkResultado = ComercialSdk.fSetDatoCteProv("CREGIMFISC", cliente.datosFiscales.regimenFiscal);
            SdkResultado = ComercialSdk.fSetDatoCteProv("CUSOCFDI", cliente.datosFiscales.usoCfdi);
            SdkResultado = ComercialSdk.fSetDatoCteProv("CEMAIL1", cliente.datosFiscales.correo);
            SdkResultado = ComercialSdk.fSetDatoCteProv("CEMAIL2", cliente.datosFiscales.correo2);
            SdkResultado = ComercialSdk.fSetDatoCteProv("CEMAIL3", cliente.datosFiscales.correo3);
            SdkResultado = ComercialSdk.fGuardaCteProv();
            if (SdkResultado != 0)
            {
                return "0008-G " + errorSDK(SdkResultado);
            }

            string mensaje = guardarDomicilioFiscalCliente(cliente, vieneDeEditar);
            if (mensaje.Trim().Length > 0)
            {
                return mensaje;
            }
            else
            {
                return "";
            }

        }
        /// <summary>
        /// Creates the address when the client is new, or when no address is found with type
        /// argument 0. It then always searches again and edits, so both paths end by saving through
        /// fGuardaDireccion. For a new client only municipality and phone are set in the edit, the
        /// rest having come from fAltaDireccion. For an existing client every address field is
        /// rewritten.
        /// </summary>
        private string guardarDomicilioFiscalCliente(Cliente cliente, bool vieneDeEditar)
        {
            tDireccion tDatosDireccion = new tDireccion();
            Int32 iIdCliteDirecc = 1;
            SdkResultado = ComercialSdk.fBuscaCteProv(cliente.datosFiscales.idDatosFiscales.ToString());
            if (SdkResultado != 0)
            {
                return "0002-G " + errorSDK(SdkResultado);
            }

            // Defaults to true, so for new clients (vieneDeEditar false) the insert branch runs on
            // the !vieneDeEditar test alone.
            bool direccionEncontrada = true;

            if (vieneDeEditar)
            {
                SdkResultado = ComercialSdk.fBuscaDireccionCteProv(cliente.datosFiscales.idDatosFiscales.ToString(), 0);
                if (SdkResultado != 0)
                {
                    direccionEncontrada = false;
                }
            }

            if (!vieneDeEditar || !direccionEncontrada)
            {
                tDatosDireccion.cCodCteProv = cliente.datosFiscales.idDatosFiscales.ToString();
                tDatosDireccion.cTipoCatalogo = (int)TIPO_CATALOGO.CLIENTES_PROVEEDORES;
                tDatosDireccion.cTipoDireccion = (int)TIPO_DIRECCION.DIRECCION_INICIALIZDA;
                tDatosDireccion.cPais = cliente.datosFiscales.pais.descripcion;
                tDatosDireccion.cCodigoPostal = cliente.datosFiscales.codigoPostal;
                tDatosDireccion.cEstado = cliente.datosFiscales.estado.descripcion;
                tDatosDireccion.cCiudad = cliente.datosFiscales.ciudad.descripcion;
                tDatosDireccion.cColonia = cliente.datosFiscales.colonia;
                tDatosDireccion.cNombreCalle = cliente.datosFiscales.calle;
                tDatosDireccion.cNumeroExterior = cliente.datosFiscales.numeroExterior;
                tDatosDireccion.cNumeroInterior = cliente.datosFiscales.numeroInterior;
                tDatosDireccion.cEmail = cliente.datosFiscales.correo;
                SdkResultado = ComercialSdk.fAltaDireccion(ref iIdCliteDirecc, ref tDatosDireccion);
                if (SdkResultado != 0)
                {
                    return "0003-G " + errorSDK(SdkResultado);
                }
            }



            // Searched again after a possible insert, so the edit below acts on a freshly located
            // record; a failure here is reported as 0004-G.
            SdkResultado = ComercialSdk.fBuscaDireccionCteProv(cliente.datosFiscales.idDatosFiscales.ToString(), 0);
            if (SdkResultado != 0)
            {
                return "0004-G " + errorSDK(SdkResultado);
            }
            SdkResultado = ComercialSdk.fEditaDireccion();
            if (SdkResultado != 0)
            {
                return "0001-5 " + errorSDK(SdkResultado);
            }

            ComercialSdk.fSetDatoDireccion("CMUNICIPIO", cliente.datosFiscales.municipio.descripcion);
            ComercialSdk.fSetDatoDireccion("CTELEFONO1", cliente.datosFiscales.telefono);
            if (vieneDeEditar)
            {
                ComercialSdk.fSetDatoDireccion("CESTADO", cliente.datosFiscales.estado.descripcion);
                ComercialSdk.fSetDatoDireccion("CCIUDAD", cliente.datosFiscales.ciudad.descripcion);
                ComercialSdk.fSetDatoDireccion("CMUNICIPIO", cliente.datosFiscales.municipio.descripcion);
                ComercialSdk.fSetDatoDireccion("CCOLONIA", cliente.datosFiscales.colonia);
                ComercialSdk.fSetDatoDireccion("CCODIGOPOSTAL", cliente.datosFiscales.codigoPostal);
                ComercialSdk.fSetDatoDireccion("CNOMBRECALLE", cliente.datosFiscales.calle);
                ComercialSdk.fSetDatoDireccion("CNUMEROEXTERIOR", cliente.datosFiscales.numeroExterior);
                ComercialSdk.fSetDatoDireccion("CNUMEROINTERIOR", cliente.datosFiscales.numeroInterior);
                ComercialSdk.fSetDatoDireccion("CEMAIL", cliente.datosFiscales.correo);

            }
            SdkResultado = ComercialSdk.fGuardaDireccion();
            if (SdkResultado != 0)
            {
                return "0006-G " + errorSDK(SdkResultado);
            }
            return "";
        }

        /// <summary>
        /// Fills serie, concept code, company ID and output folder from configuracion, then asks
        /// the model to register the document. The registered Documento it returns carries the
        /// folio that every later SDK call uses. Any null along the way returns null, which callers
        /// report as a serie or folio failure.
        /// </summary>
        private Documento obtenerSerieFolio(Documento documento)
        {
            if (configuracion == null)
            {
                return null;
            }
            documento.serie = configuracion.serie;
            documento.codigoConcepto = configuracion.codigoConcepto;
            documento.idEmpresaContpaq = configuracion.idEmpresaContpaq;
            documento.rutaDocumentos = configuracion.SdkRutaComprobantes;
            documento = cFDIComprobanteModelo.registrarDocumentoContpaqi(documento);
            if (documento == null)
            {
                return null;
            }

            // Listas.rfcGenericos() decides whether the customer's RFC counts as generic. Only
            // then is a non-blank razonSocialGenerica saved as well.
            if (Common.Utils.Listas.rfcGenericos().Contains(documento.datosFiscales.rfc))
            {
                if (documento.razonSocialGenerica != null && documento.razonSocialGenerica.Trim().Length > 0)
                {
                    documento = cFDIComprobanteModelo.actualizarDatosGenericosContpaqi(documento);
                    if (documento == null)
                    {
                        return null;
                    }
                }

            }

            return documento;
        }

        /// <summary>
        /// Full invoice path for one Documento. The business checks (cancelled, unpaid, returns,
        /// already stamped, unknown products, save-only) all run before any SDK session, so a
        /// rejection never opens the SDK. Exito is 1 on success and 2 for already stamped, missing
        /// products or save-only; other failures leave it unset. finally always calls
        /// terminarProceso, so even early returns unlock and close what is open.
        /// </summary>
        public Respuesta GenerarDocumento(Documento documento)
        {
            cambiarTextoEstatus("Inicializando SDK", Color.MediumSeaGreen);
            inicializar();
            Respuesta respuesta = new Respuesta();

            try
            {
                cambiarTextoEstatus("Validando cancelación", Color.MediumSeaGreen);
                if (documento.elementoCancelado)
                {
                    respuesta.Mensage = "Elemento Cancelado, no se puede continuar";
                    return respuesta;
                }
                cambiarTextoEstatus("Validando pagos", Color.MediumSeaGreen);
                if (!documento.elementoPagado)
                {
                    respuesta.Mensage = "Elemento no pagado, no se puede continuar";
                    return respuesta;
                }

                cambiarTextoEstatus("Validando devolución", Color.MediumSeaGreen);
                // Only remisiones and tickets are checked for returns; other element types pass
                // straight through.
                if (documento.elemento == TipoElemento.REMISION)
                {
                    DevolucionModelo modeloDevolucion = new DevolucionModelo();
                    bool tieneDevolucion = modeloDevolucion.existeDevolucion(ElementoDevolucion.REMISION, documento.idElemento);
                    if (tieneDevolucion)
                    {
                        respuesta.Mensage = "La remisión tiene una devolución, no se puede continuar con la generación del comprobante Fiscal.";
                        return respuesta;
                    }
                }
                else
                if (documento.elemento == TipoElemento.TICKET)
                {
                    DevolucionModelo modeloDevolucion = new DevolucionModelo();
                    bool tieneDevolucion = modeloDevolucion.existeDevolucion(ElementoDevolucion.TICKET, documento.idElemento);
                    if (tieneDevolucion)
                    {
                        respuesta.Mensage = "El ticket tiene una devolución, no se puede continuar con la generación del comprobante Fiscal.";
                        return respuesta;
                    }

                }
                cambiarTextoEstatus("Obteniendo la serie y folio", Color.MediumSeaGreen);
                // Replaces documento with the registered instance; every later step uses the
                // returned object.
                documento = obtenerSerieFolio(documento);
                if (documento == null)
                {
                    respuesta.Mensage = "No se pudo obtener la serie o el folio para el comprobante";
                    return respuesta;
                }

                // An audit entry is written for every attempt that gets a folio, including one
                // rejected right after as already stamped.
                auditoriaModelo.guardar(null,$"FACTURAS - RFC:{documento.datosFiscales.rfc},SERIE:{documento.serie},FOLIO:{documento.folio},FORMA_PAGO:{documento.formaPago},METODO_PAGO:{documento.metodoPago},REGIMEN:{documento.regimenFiscal},USO:{documento.usoCfdi}", "");

                cambiarTextoEstatus("Validando timbre existente", Color.MediumSeaGreen);
                if (documento.timbrado)
                {
                    respuesta.Exito = 2;
                    respuesta.Mensage = "El elemento ya se encuentra timbrado, no es posible continuar.";
                    return respuesta;
                }

                // productosValidar is sent as is, with branch 0L, and any codes returned are
                // joined with commas. The document goes back in Data with Exito 2.
                if (documento.productosValidar != null && documento.productosValidar.Count() > 0)
                {
                    cambiarTextoEstatus("Validando productos existentes", Color.MediumSeaGreen);

                    string errores = "";
                    List<string> productosIncorrectos = reporteSqlModelo.validarProductosExistentes(documento.productosValidar, 0L);
                    if (productosIncorrectos != null)
                    {
                        errores = String.Join(",", productosIncorrectos);
                    }
                    if (errores.Trim().Length > 0)
                    {
                        respuesta.Data = documento;
                        respuesta.Exito = 2;
                        respuesta.Mensage = "=>Productos no existentes.\n   =>" + errores + ".\n";
                        return respuesta;
                    }
                }

                // soloGuardar stops after registration and validation, before the SDK is opened,
                // and reports Exito 2.
                if (documento.soloGuardar)
                {
                    respuesta.Data = documento;
                    respuesta.Exito = 2;
                    respuesta.Mensage = "Guardado correctamente";
                    return respuesta;
                }

                string mensajeRespuesta;
                cambiarTextoEstatus("Iniciando proceso", Color.MediumSeaGreen);
                mensajeRespuesta = iniciarProceso();
                if (mensajeRespuesta.Trim().Length > 0)
                {
                    terminarProceso();
                    respuesta.Mensage = mensajeRespuesta + " 0001-A";
                    return respuesta;
                }

                cambiarTextoEstatus("Validando el cliente", Color.MediumSeaGreen);
                mensajeRespuesta = validarCliente(documento);
                if (mensajeRespuesta.Trim().Length > 0)
                {
                    respuesta.Mensage = mensajeRespuesta;
                    terminarProceso();
                    return respuesta;
                }

                // generacionDocumento sets idDocumento once an SDK document exists. The old
                // document is deleted by serie and folio and the ID reset, so generation creates a
                // fresh document instead of adding movements to the old one.
                if (documento.idDocumento > 0 && !documento.timbrado)
                {
                    cambiarTextoEstatus("Eliminando documento para reemplazar", Color.MediumSeaGreen);
                    mensajeRespuesta = eliminarDocumento(documento);
                    if (mensajeRespuesta.Trim().Length > 0)
                    {
                        respuesta.Mensage = mensajeRespuesta;
                        terminarProceso();
                        return respuesta;
                    }
                    documento.idDocumento = 0;
                }

                cambiarTextoEstatus("Generando documento", Color.MediumSeaGreen);
                mensajeRespuesta = generacionDocumento(documento);
                // Data is set before the result is checked, so a failed generation still returns
                // the document with whatever ID and flags it reached.
                respuesta.Data = documento;
                if (mensajeRespuesta.Trim().Length > 0)
                {
                    respuesta.Mensage = mensajeRespuesta;
                    terminarProceso();
                    return respuesta;
                }

                cambiarTextoEstatus("Terminando el proceso", Color.MediumSeaGreen);
                mensajeRespuesta = terminarProceso();
                if (mensajeRespuesta.Trim().Length > 0)
                {
                    respuesta.Mensage = mensajeRespuesta + " 0001-C";
                    return respuesta;
                }
                respuesta.Exito = 1;
                respuesta.Mensage = "Documento generado correctamente";

            }
            catch (Exception ex)
            {
                respuesta.Mensage = respuesta.Mensage + " " + ex.Message + " - " + ex.InnerException + "\n Ruta SDK: " + configuracion?.SdkRutaEjecutables + "\n Error " + ex.StackTrace;
            }
            finally
            {
                // Closes even after exceptions and early returns. When the try already closed,
                // this second call only unlocks and sleeps.
                terminarProceso();
                SetCurrentDirectory(LibPath);
            }
            // Data is set to documento on every path that reaches this line, including the
            // exception path.
            respuesta.Data = documento;
            return respuesta;
        }

        /// <summary>
        /// Registers the client only when fBuscaCteProv cannot find code idDatosFiscales; an
        /// existing client is left unchanged here. The CFDI use and regime of an existing client
        /// are written later during generation. The AC01 suffix marks registration failures raised
        /// from this check.
        /// </summary>
        private string validarCliente(Documento documento)
        {
            string resultado = "";
            Cliente cliente = new Cliente();
            cliente.datosFiscales = documento.datosFiscales;
            SdkResultado = ComercialSdk.fBuscaCteProv(cliente.datosFiscales.idDatosFiscales.ToString());
            if (SdkResultado != 0)
            {
                resultado = guardadoCliente(cliente);
                if (resultado.Trim().Length > 0)
                {
                    resultado += " - AC01 - No se pudo registrar la información del cliente.";
                }
            }
            return resultado;
        }
        /// <summary>
        /// Deletes the SDK document for the configured concept and the document's serie and folio.
        /// Search result 3 returns an empty string, so the caller continues as if nothing needed
        /// deleting. Any other search failure, or a failed delete, returns an error text.
        /// </summary>
        private string eliminarDocumento(Documento documento)
        {
            string cSerie = documento.serie;
            // Converting through double normalises the folio text: "0015" becomes 15.0 and then
            // "15". Creation, search and emission all convert the same way, so the searches agree.
            double cFolio = (Convert.ToDouble(documento.folio.ToString()));
            SdkResultado = ComercialSdk.fBuscarDocumento(configuracion.codigoConcepto, cSerie, cFolio.ToString());
            if (SdkResultado != 0)
            {
                if (SdkResultado == 3)
                {
                    return "";
                }
                return $"0001-E - Error al buscar el documento a eliminar [{documento.serie}-{documento.folio}-{documento.codigoConcepto}] - " + errorSDK(SdkResultado);
            }
            SdkResultado = ComercialSdk.fBorraDocumento();
            if (SdkResultado != 0)
            {
                return "0002-E " + errorSDK(SdkResultado) + SdkResultado.ToString();
            }
            return "";
        }
        /// <summary>
        /// Creates the SDK document when the search returns 3, adds one movement per product, and
        /// cross-checks the total and the product count. It then emits the invoice and writes both
        /// output files. ID, stamp flag and files-generated flag are saved through
        /// cFDIComprobanteModelo at each stage. A failing step returns a numbered message and
        /// leaves later steps undone, so the saved flags show how far it got.
        /// </summary>
        private string generacionDocumento(Documento documento)
        {
            string cCodigoCliente = documento.datosFiscales.idDatosFiscales.ToString();
            tDocumento tDatosDocumento = new tDocumento();
            tMovimiento tDatosMovimiento = new tMovimiento();
            StringBuilder sValor = new StringBuilder(255);
            StringBuilder sValorMonto = new StringBuilder(255);
            Int32 iIdDocumento = 0;
            Int32 iIdMovimiento = 0;
            string cSerie = configuracion.serie;
            double cFolio = (Convert.ToDouble(documento.folio));
            // Every movement goes to warehouse code "1".
            string cCodAlmacen = "1";

            cambiarTextoEstatus("Buscando documento", Color.MediumSeaGreen);
            SdkResultado = ComercialSdk.fBuscarDocumento(configuracion.codigoConcepto, cSerie, cFolio.ToString());
            // Only result 3 creates the document. Any other non-zero result skips creation and
            // falls through to the second search, which reports 005 if it also fails.
            if (SdkResultado == 3)
            {
                cambiarTextoEstatus("Buscando cliente", Color.MediumSeaGreen);
                SdkResultado = ComercialSdk.fBuscaCteProv(cCodigoCliente);
                if (SdkResultado != 0)
                {
                    return "001 - Error al buscar el cliente - " + errorSDK(SdkResultado);
                }
                cambiarTextoEstatus("Editar cliente", Color.MediumSeaGreen);
                ComercialSdk.fEditaCteProv();
                // The CFDI use and tax regime chosen for this invoice are written onto the client
                // before the document is created.
                SdkResultado = ComercialSdk.fSetDatoCteProv("CUSOCFDI", documento.usoCfdi);
                SdkResultado = ComercialSdk.fSetDatoCteProv("CREGIMFISC", documento.regimenFiscal);
                if (SdkResultado != 0)
                {
                    return "002 - Error al editar el cliente - " + errorSDK(SdkResultado);
                }
                SdkResultado = ComercialSdk.fGuardaCteProv();
                if (SdkResultado != 0)
                {
                    return "003 - error al guardar el cliente - " + errorSDK(SdkResultado);
                }
                //ACTUALIZAR USO CFDI 

                clienteModelo.actualizarRegimenFiscal(documento.datosFiscales.idDatosFiscales, documento.regimenFiscal, documento.usoCfdi);


                // The builder gathers every header field sent to fAltaDocumento. It is written to
                // the Windows event log only when the insert fails.
                StringBuilder error = new StringBuilder("004 - Error en el alta del documento");
                cambiarTextoEstatus("Alta del documento", Color.MediumSeaGreen);
                tDatosDocumento.aCodConcepto = configuracion.codigoConcepto;
                tDatosDocumento.aSerie = cSerie;
                tDatosDocumento.aFolio = cFolio;
                // The document date is always today's date.
                tDatosDocumento.aFecha = DateTime.Today.ToString("MM/dd/yyyy");
                tDatosDocumento.aCodigoCteProv = cCodigoCliente;
                tDatosDocumento.aSistemaOrigen = configuracion.sistemaOrigen;
                // Every document uses currency 1 with exchange rate 1.
                tDatosDocumento.aNumMoneda = 1;
                tDatosDocumento.aTipoCambio = 1;
                SdkResultado = ComercialSdk.fAltaDocumento(ref iIdDocumento, ref tDatosDocumento);
                if (SdkResultado != 0)
                {
                    error.Append("SdkDocumento.aCodConcepto -> " + tDatosDocumento.aCodConcepto + "\n");
                    error.Append("SdkDocumento.aSerie -> " + tDatosDocumento.aSerie + "\n");
                    error.Append("SdkDocumento.aFolio -> " + tDatosDocumento.aFolio.ToString() + "\n");
                    error.Append("SdkDocumento.aFecha -> " + tDatosDocumento.aFecha + "\n");
                    error.Append("SdkDocumento.aCodigoCteProv -> " + tDatosDocumento.aCodigoCteProv + "\n");
                    error.Append("SdkDocumento.aSistemaOrigen -> " + tDatosDocumento.aSistemaOrigen.ToString() + "\n");
                    error.Append("SdkDocumento.aNumMoneda -> " + tDatosDocumento.aNumMoneda.ToString() + "\n");
                    error.Append("SdkDocumento.aTipoCambio -> " + tDatosDocumento.aTipoCambio.ToString() + "\n");
                    EventLog.WriteEntry("Aplicación 'Ferretería Ejemplo' Facturación.", error.ToString(), EventLogEntryType.Information);
                    return "004 - Error en el alta del documento - " + errorSDK(SdkResultado);
                }
                ComercialSdk.fEditarDocumento();
                // formaPago goes into the CMETODOPAG field, while metodoPago decides CCANTPARCI. A
                // metodoPago other than "PUE" or "PPD" leaves CCANTPARCI unset.
                ComercialSdk.fSetDatoDocumento("CMETODOPAG", documento.formaPago);

                ComercialSdk.fSetDatoDocumento("COBSERVACIONES", documento.observaciones);

                if (documento.metodoPago == "PUE")
                {
                    ComercialSdk.fSetDatoDocumento("CCANTPARCI", "1");
                }
                if (documento.metodoPago == "PPD")
                {
                    ComercialSdk.fSetDatoDocumento("CCANTPARCI", "2");
                }

                // For a generic RFC with a non-blank razonSocialGenerica, that name replaces both
                // the document's CRAZONSOCIAL and its CDESTINATARIO.
                if (Common.Utils.Listas.rfcGenericos().Contains(documento.datosFiscales.rfc))
                {
                    if (documento.razonSocialGenerica != null && documento.razonSocialGenerica.Trim().Length > 0)
                    {
                        ComercialSdk.fSetDatoDocumento("CRAZONSOCIAL", documento.razonSocialGenerica);
                        ComercialSdk.fSetDatoDocumento("CDESTINATARIO", documento.razonSocialGenerica);
                    }

                }
                cambiarTextoEstatus("Guardando documento", Color.MediumSeaGreen);
                ComercialSdk.fGuardaDocumento();
            }

            // Both paths search again, so the ID is read from the document now located, whether
            // just created or already present.
            SdkResultado = ComercialSdk.fBuscarDocumento(configuracion.codigoConcepto, cSerie, cFolio.ToString());
            if (SdkResultado != 0)
            {
                return "005 - Error al buscar el Documento  - " + errorSDK(SdkResultado);
            }
            SdkResultado = ComercialSdk.fLeeDatoDocumento("CIDDOCUMENTO", sValor, 255);
            if (SdkResultado != 0)
            {
                return "006 - Error al obtener el ID del documento - " + errorSDK(SdkResultado);
            }
            else
            {
                // Int32.Parse throws on non-numeric text, which GenerarDocumento catches. The ID
                // is saved right away, so a later attempt sees idDocumento > 0 and deletes this
                // document first.
                documento.idDocumento = Int32.Parse(sValor.ToString());
                documento = cFDIComprobanteModelo.actualizarDocumentoContpaqi(documento);
                if (documento == null)
                {
                    return "007 - Error al actualizar el id del documento";
                }
            }



            cambiarTextoEstatus("Procesar productos", Color.MediumSeaGreen);
            int totalProductos = documento.productos.Count();
            int posActual = 0;
            foreach (var producto in documento.productos)
            {

                cambiarTextoEstatus($"Procesando producto [{++posActual} de {totalProductos}] - [{producto.codigoInterno} - {producto.descripcion}]", Color.MediumSeaGreen);
                tDatosMovimiento.aCodProdSer = producto.codigoInterno;
                tDatosMovimiento.aCodAlmacen = cCodAlmacen;
                tDatosMovimiento.aUnidades = producto.cantidadVenta;
                tDatosMovimiento.aPrecio = producto.precioVenta;

                // The document ID is parsed from sValor for every movement. tDatosMovimiento is
                // reused, with all four fields overwritten for each product. The first product
                // that fails aborts the loop with its code in the message.
                SdkResultado = ComercialSdk.fAltaMovimiento(Convert.ToInt32(sValor.ToString()), ref iIdMovimiento, ref tDatosMovimiento);
                if (SdkResultado != 0)
                {
                    return $"008 - [PROD {producto.codigoInterno}] - " + errorSDK(SdkResultado);
                }


            }
            double montodocTimbrado = 0;
            cambiarTextoEstatus("Validando totales", Color.MediumSeaGreen);
            // CTOTAL is read after the movement loop and then compared with documento.monto at two
            // decimals.
            SdkResultado = ComercialSdk.fLeeDatoDocumento("CTOTAL", sValorMonto, 255);
            if (SdkResultado != 0)
            {
                return "006 - Error al obtener el monto del documento - " + errorSDK(SdkResultado);
            }

            // Double.TryParse without a format provider uses the current culture, so the SDK text
            // has to parse under it.
            if (!Double.TryParse(sValorMonto.ToString().Trim(), out montodocTimbrado))
            {
                return "007.2 - Monto de la FACTURA no válido:" + sValorMonto.ToString().Trim();
            }

            // Both sides are rounded to two places with Math.Round's default to-even rule. For
            // example, 10.125 becomes 10.12, so a system amount of 10.125 matches an SDK total of
            // 10.12, while 10.13 fails with 007.4.
            if (Math.Round(documento.monto, 2) != Math.Round(montodocTimbrado, 2))
            {
                return $"007.4 - Montos distintos SISTEMA:{Math.Round(documento.monto, 2).ToString("N2")}, FACTURA:{Math.Round(montodocTimbrado, 2).ToString("N2")}";

            }
            // A second, separate check through SQL with branch 0L: the number of products recorded
            // for this serie and folio must equal documento.productos.Count().
            ValidacionFacturaMontosDTO validacionTotales = reporteSqlModelo.validacionTotales(documento.serie, documento.folio.ToString(), 0L);
            if (validacionTotales == null)
            {
                return $"007.6 - No se pudo obtener información de los montos.";
            }
            if (validacionTotales.cuantosProductos != documento.productos.Count())
            {
                return $"007.8 - Número de productos distinto Contpaq:{validacionTotales.cuantosProductos}, Sistema:{documento.productos.Count()}.";
            };

            cambiarTextoEstatus("Emitiendo el documento", Color.MediumSeaGreen);
            // Emission uses configuracion.serie and the emitter password from configuration, with
            // an empty string as the last argument.
            SdkResultado = ComercialSdk.fEmitirDocumento(configuracion.codigoConcepto, configuracion.serie, Convert.ToDouble(documento.folio), configuracion.passwordEmisor, "");
            if (SdkResultado != 0)
            {
                return "009 - Error al emitir el documento - " + errorSDK(SdkResultado);
            }


            // The stamp flag is saved right after emission, before any file export. If the export
            // fails, the document stays marked as stamped, and GenerarFormatos can produce the
            // files later.
            documento.timbrado = true;
            documento = cFDIComprobanteModelo.actualizarTimbradoDocumentoContpaqi(documento);
            if (documento == null)
            {
                return "010 - Error al actualizar documento como timbrado";
            }



            cambiarTextoEstatus("Generando archivo PDF", Color.MediumSeaGreen);
            // fEntregEnDiscoXML is called twice into SdkRutaReporte, with format argument 0 and
            // then 1. Each call has its own failure code, 011 and 012.
            SdkResultado = ComercialSdk.fEntregEnDiscoXML(configuracion.codigoConcepto, configuracion.serie, Convert.ToDouble(documento.folio), 0, configuracion.SdkRutaReporte);
            if (SdkResultado != 0)
            {
                return "011 - Error al generar el XML - " + errorSDK(SdkResultado);
            }

            cambiarTextoEstatus("Generando archivo XML", Color.MediumSeaGreen);
            SdkResultado = ComercialSdk.fEntregEnDiscoXML(configuracion.codigoConcepto, configuracion.serie, Convert.ToDouble(documento.folio), 1, configuracion.SdkRutaReporte);
            if (SdkResultado != 0)
            {
                return "012 - Error al generar el PDF - " + errorSDK(SdkResultado);
            }
            // documentosGenerados is set and saved only after both exports succeeded.
            documento.documentosGenerados = true;
            documento = cFDIComprobanteModelo.actualizarGeneracionDocumentosContpaqi(documento);
            if (documento == null)
            {
                return "013 - Error al actualizar como documentos generados";
            }
            return "";
        }

        /// <summary>
        /// Emits by concept, configured serie and folio. On failure it returns the bare errorSDK
        /// text without a numbered prefix.
        /// </summary>
        private string TimbrarDocumento(Documento documento)
        {

            SdkResultado = ComercialSdk.fEmitirDocumento(configuracion.codigoConcepto, configuracion.serie, Convert.ToDouble(documento.folio), configuracion.passwordEmisor, "");
            if (SdkResultado != 0)
            {
                return errorSDK(SdkResultado);
            }
            return "";

        }

        /// <summary>
        /// Exports the files again for an already stamped document. It refuses unstamped documents,
        /// and refuses documents whose files were already generated unless esRegenerar is true. The
        /// suffixes " 0031-A" and " 0031-C" mark open and close failures.
        /// </summary>
        public Respuesta GenerarFormatos(Documento documento, bool esRegenerar)
        {
            inicializar();
            Respuesta respuesta = new Respuesta();

            try
            {
                documento = obtenerSerieFolio(documento);
                if (documento == null)
                {
                    respuesta.Mensage = "No se pudo obtener la información del comprobante";
                    return respuesta;
                }

                if (!documento.timbrado)
                {
                    respuesta.Mensage = "El elemento no encuentra timbrado, no es posible continuar.";
                    return respuesta;
                }

                // For example, documentosGenerados true with esRegenerar false stops here; with
                // esRegenerar true the files are written again.
                if (documento.documentosGenerados && !esRegenerar)
                {
                    respuesta.Mensage = "El elemento ya tiene los formatos generados, no es posible continuar.";
                    return respuesta;
                }

                string mensajeRespuesta = iniciarProceso();
                if (mensajeRespuesta.Trim().Length > 0)
                {
                    terminarProceso();
                    respuesta.Mensage = mensajeRespuesta + " 0031-A";
                    return respuesta;
                }

                mensajeRespuesta = generacionFormatos(documento);
                respuesta.Data = documento;
                if (mensajeRespuesta.Trim().Length > 0)
                {
                    respuesta.Mensage = mensajeRespuesta;
                    terminarProceso();
                    return respuesta;
                }

                mensajeRespuesta = terminarProceso();
                if (mensajeRespuesta.Trim().Length > 0)
                {
                    respuesta.Mensage = mensajeRespuesta + " 0031-C";
                    return respuesta;
                }
                respuesta.Exito = 1;
                respuesta.Mensage = "Formatos generados correctamente";


            }
            catch (Exception ex)
            {
                respuesta.Mensage = respuesta.Mensage + " " + ex.Message + " - " + ex.InnerException + "\n Ruta SDK: " + configuracion.SdkRutaEjecutables + "\n Error " + ex.StackTrace;
                terminarProceso();
            }
            finally
            {
                desbloqueaDocumento();
                SetCurrentDirectory(LibPath);
            }
            respuesta.Data = documento;
            return respuesta;
        }

        /// <summary>
        /// Searches the document before exporting; only result 3 counts as a failed search, and any
        /// other code goes on to export. Sets and saves documentosGenerados after both exports.
        /// </summary>
        private string generacionFormatos(Documento documento)
        {
            StringBuilder sValor = new StringBuilder(255);
            string cSerie = configuracion.serie;
            double cFolio = (Convert.ToDouble(documento.folio));


            SdkResultado = ComercialSdk.fBuscarDocumento(configuracion.codigoConcepto, cSerie, cFolio.ToString());
            if (SdkResultado == 3)
            {
                return "030 - Error al buscar el documento - " + errorSDK(SdkResultado);
            }

            SdkResultado = ComercialSdk.fEntregEnDiscoXML(configuracion.codigoConcepto, configuracion.serie, Convert.ToDouble(documento.folio), 0, configuracion.SdkRutaReporte);
            if (SdkResultado != 0)
            {
                return "031 - Error al generar el XML - " + errorSDK(SdkResultado);
            }

            SdkResultado = ComercialSdk.fEntregEnDiscoXML(configuracion.codigoConcepto, configuracion.serie, Convert.ToDouble(documento.folio), 1, configuracion.SdkRutaReporte);
            if (SdkResultado != 0)
            {
                return "032 - Error al generar el PDF - " + errorSDK(SdkResultado);
            }
            documento.documentosGenerados = true;
            documento = cFDIComprobanteModelo.actualizarGeneracionDocumentosContpaqi(documento);
            if (documento == null)
            {
                return "033 - Error al actualizar como documentos generados";
            }

            return "";
        }

        /// <summary>
        /// Variant for callers holding their own configuration. It switches to that configuration's
        /// executables folder and switches back to LibPath only on failure. On success the
        /// directory stays changed until cerrarSDK restores it. The configuracion field is not
        /// touched.
        /// </summary>
        public string abrirSDK(ConfiguracionContpaqi configuracion)
        {
            sdkAbierto = false;
            SetCurrentDirectory(configuracion.SdkRutaEjecutables);
            ComercialSdk.fInicioSesionSDK(configuracion.SdkUsuario, configuracion.SdkClave);
            SdkResultado = ComercialSdk.fSetNombrePAQ(configuracion.SdkSistema);
            if (SdkResultado != 0)
            {
                SetCurrentDirectory(LibPath);
                return "Error al abrir el SDK " + errorSDK(SdkResultado);
            }
            sdkAbierto = true;
            return "";
        }
        /// <summary>
        /// Unlocks, ends the SDK session, waits half a second, clears the flag and restores
        /// LibPath, in that order. An exception skips the remaining steps and returns the error
        /// text.
        /// </summary>
        public string cerrarSDK()
        {
            try
            {
                ComercialSdk.fDesbloqueaDocumento();
                ComercialSdk.fTerminaSDK();
                Thread.Sleep(500);
                sdkAbierto = false;
                SetCurrentDirectory(LibPath);
            }
            catch
            {
                return " - " + "[Error al cerrar el SDK]";
            }
            return "";
        }
        /// <summary>
        /// Delegates to the string overload, whose error message includes the numeric code in
        /// quotes.
        /// </summary>
        public string abrirEmpresa(ConfiguracionContpaqi configuracion)
        {
            return abrirEmpresa(configuracion.SdkRutaEmpresa);
        }
        /// <summary>
        /// Closes without consulting empresaAbierta. The return code of fCierraEmpresa is ignored;
        /// only an exception gives an error text.
        /// </summary>
        public string cerrarEmpresa()
        {
            try
            {
                ComercialSdk.fCierraEmpresa();
                empresaAbierta = false;
            }
            catch
            {
                return "Error al cerrar la Empresa";
            }
            return "";
        }
        /// <summary>
        /// Walks the company list with fPosPrimerEmpresa and then fPosSiguienteEmpresa, reusing the
        /// 255-character name and path buffers on each step. A result of 2 ends the walk before
        /// anything is added. Any other non-zero result adds that entry and then ends the loop.
        /// </summary>
        public List<CatalogoEmpresasContpaq> listarEmpresas()
        {
            List<CatalogoEmpresasContpaq> catalogoSistemas = new List<CatalogoEmpresasContpaq>();
            StringBuilder nomCom = new StringBuilder(255);
            StringBuilder ruta = new StringBuilder(255);
            int numReg = 0;
            SdkResultado = ComercialSdk.fPosPrimerEmpresa(ref numReg, nomCom, ruta);
            if (SdkResultado == 0)
            {
                catalogoSistemas.Add(new CatalogoEmpresasContpaq { idEmpresa = numReg, empresa = nomCom.ToString(), ruta = ruta.ToString() });
            }
            do
            {
                SdkResultado = ComercialSdk.fPosSiguienteEmpresa(ref numReg, nomCom, ruta);
                if (SdkResultado == 2)
                {
                    break;
                }
                catalogoSistemas.Add(new CatalogoEmpresasContpaq
                { idEmpresa = numReg, empresa = nomCom.ToString(), ruta = ruta.ToString() });
            }
            while (SdkResultado == 0);

            return catalogoSistemas;

        }

        /// <summary>
        /// Scans all document concepts and keeps those whose CIDDOCUMENTODE reads exactly "4",
        /// returning their code and name. The first record is read before the loop, because
        /// positioning is split between fPosPrimerConceptoDocto and fPosSiguienteConceptoDocto. The
        /// loop stops once CNOMBRECONCEPTO reads as empty.
        /// </summary>
        public List<CatalogoConceptosContpaq> listaConceptos()
        {
            List<CatalogoConceptosContpaq> catalogConcepotos = new List<CatalogoConceptosContpaq>();
            string numerConceptoConsultar = "4";
            StringBuilder nIdConceptoDocumento = new StringBuilder(255);
            StringBuilder nCodigoConcepto = new StringBuilder(255);
            StringBuilder nDescripcionConcepto = new StringBuilder(255);
            SdkResultado = ComercialSdk.fPosPrimerConceptoDocto();
            // Each read fills its own buffer for the concept currently positioned.
            SdkResultado = ComercialSdk.fLeeDatoConceptoDocto("CIDDOCUMENTODE", nIdConceptoDocumento, 255);
            SdkResultado = ComercialSdk.fLeeDatoConceptoDocto("CCODIGOCONCEPTO", nCodigoConcepto, 255);
            SdkResultado = ComercialSdk.fLeeDatoConceptoDocto("CNOMBRECONCEPTO", nDescripcionConcepto, 255);
            if (nIdConceptoDocumento.ToString() == numerConceptoConsultar)
            {
                catalogConcepotos.Add(new CatalogoConceptosContpaq { codigoConcepto = nCodigoConcepto.ToString(), descripcionConcepto = nDescripcionConcepto.ToString() });
            }
            do
            {
                SdkResultado = ComercialSdk.fPosSiguienteConceptoDocto();
                SdkResultado = ComercialSdk.fLeeDatoConceptoDocto("CIDDOCUMENTODE", nIdConceptoDocumento, 255);
                SdkResultado = ComercialSdk.fLeeDatoConceptoDocto("CCODIGOCONCEPTO", nCodigoConcepto, 255);
                SdkResultado = ComercialSdk.fLeeDatoConceptoDocto("CNOMBRECONCEPTO", nDescripcionConcepto, 255);
                if (nIdConceptoDocumento.ToString() == numerConceptoConsultar)
                {
                    catalogConcepotos.Add(new CatalogoConceptosContpaq { codigoConcepto = nCodigoConcepto.ToString(), descripcionConcepto = nDescripcionConcepto.ToString() });
                }
            } while (nDescripcionConcepto.ToString() != "");            
            return catalogConcepotos;

        }

        /// <summary>
        /// Opens the company at an explicit path. empresaAbierta turns true only when fAbreEmpresa
        /// returns 0.
        /// </summary>
        public string abrirEmpresa(string rutaEmpresa)
        {
            empresaAbierta = false;
            SdkResultado = ComercialSdk.fAbreEmpresa(rutaEmpresa);
            if (SdkResultado != 0)
            {
                return $"Error al abrir la Empresa codigo: '{SdkResultado}' "+ errorSDK(SdkResultado);
            }
            empresaAbierta = true;
            return "";
        }

        /// <summary>
        /// Boolean wrapper that returns false when either step returned text. If the company step
        /// fails, the SDK session opened by the first step is left open.
        /// </summary>
        public bool abrirSdkEmpresa(ConfiguracionContpaqi configuracion)
        {
            string resultado = abrirSDK(configuracion);
            if (resultado.Trim().Length > 0)
            {
                return false;
            }
            resultado = abrirEmpresa(configuracion);
            if (resultado.Trim().Length > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Closes the company, then the SDK. A failed company close returns false before cerrarSDK
        /// runs, so in that case the directory is not restored either.
        /// </summary>
        public bool cerrarSdkEmpresa()
        {
            string resultado = cerrarEmpresa();
            if (resultado.Trim().Length > 0)
            {
                return false;
            }

            resultado = cerrarSDK();
            if (resultado.Trim().Length > 0)
            {
                return false;
            }
            return true;
        }
        public void actualizarMensajeDocumentoContpaqi(Documento documento)
        {
            cFDIComprobanteModelo.actualizarMensajeDocumentoContpaqi(documento);
        }


        public SeccionFactura guardarSeccionFactura(SeccionFactura seccionFactura)
        {
            return cFDIComprobanteModelo.guardarSeccionFactura(seccionFactura);
        }

        /// <summary>
        /// Cancels the SDK document of the configured concept and serie with the documento's folio,
        /// in the same open–work–close cycle and message suffixes as GuardarProducto.
        /// </summary>
        public Respuesta CancelarDocumento(Documento documento)
        {
            inicializar();
            Respuesta respuesta = new Respuesta();
            try
            {
                string mensajeRespuesta = iniciarProceso();
                if (mensajeRespuesta.Trim().Length > 0)
                {
                    terminarProceso();
                    respuesta.Mensage = mensajeRespuesta + " 0001-A";
                    return respuesta;
                }

                double cFolio = (Convert.ToDouble(documento.folio));
                SdkResultado = ComercialSdk.fBuscarDocumento(configuracion.codigoConcepto, configuracion.serie, cFolio.ToString());
                if (SdkResultado != 0)
                {
                    respuesta.Mensage = $"0001-X - Error al buscar el documento a cancelar [{configuracion.serie}-{documento.folio}] - " + errorSDK(SdkResultado);
                    terminarProceso();
                    return respuesta;
                }
                SdkResultado = ComercialSdk.fCancelaDocumento();
                if (SdkResultado != 0)
                {
                    respuesta.Mensage = "0002-X - Error al cancelar el documento - " + errorSDK(SdkResultado);
                    terminarProceso();
                    return respuesta;
                }

                mensajeRespuesta = terminarProceso();
                if (mensajeRespuesta.Trim().Length > 0)
                {
                    respuesta.Mensage = mensajeRespuesta + " 0001-C";
                    return respuesta;
                }
                respuesta.Exito = 1;
                respuesta.Mensage = "Documento cancelado correctamente";
            }
            catch (Exception ex)
            {
                respuesta.Mensage = respuesta.Mensage + " " + ex.Message + " - " + ex.InnerException + "\n Ruta SDK: " + configuracion.SdkRutaEjecutables + "\n Error " + ex.StackTrace;
                terminarProceso();
            }
            finally
            {
                desbloqueaDocumento();
                SetCurrentDirectory(LibPath);
            }

            return respuesta;
        }

        public void modificarControl(bool habilitar)
        {

        }

        /// <summary>
        /// Forwards to opener when one is set. The worker methods call this between SDK steps, so
        /// the opener receives each progress line in order.
        /// </summary>
        public void cambiarTextoEstatus(string texto, Color colorFondo)
        {

            if (opener != null)
            {
                opener.cambiarTextoEstatus(texto, colorFondo);
            }
           
        }

        public void validacionErrorEstadoInvalido(bool cambiar)
        {
        }

        #region Facturación por Control de Factura

        /// <summary>
        /// Processes a batch of invoice sections in one SDK session. GENERAR_OTIMBRAR registers the
        /// client from the first section and any missing products, then for each section deletes an
        /// earlier unstamped document and generates, stamps and exports it. SOLO_GENERAR_FORMATOS
        /// only exports the files again. With omitirMensajes false, the first section error ends
        /// the batch; with it true, errors go into each section's mensaje and the loop continues.
        /// </summary>
        public Respuesta facturarControlFactura(ControlFactura controlFactura, bool signalR = false)
        {
            cambiarTextoEstatus("Inicializando SDK", Color.MediumSeaGreen);
            inicializar();
            Respuesta respuesta = new Respuesta();
            try
            {

                // With signalR the request's configuration is adopted. When a local configuration
                // loaded, the comprobantes and executables folders come from it, and the report
                // keeps the request's file name inside the local report folder. For example, a
                // local report in folder R and a request file f.rep give R\f.rep. Without a local
                // configuration, the request's values are used unchanged.
                if (signalR)
                {
                    if (configuracion != null)
                    {
                        var archivo = Path.GetFileName(controlFactura.configuracion.SdkRutaReporte) ?? "";
                        var ruta = (Path.GetDirectoryName(configuracion.SdkRutaReporte) ) + "\\";
                        controlFactura.configuracion.SdkRutaComprobantes = configuracion.SdkRutaComprobantes;
                        controlFactura.configuracion.SdkRutaEjecutables= configuracion.SdkRutaEjecutables;
                        controlFactura.configuracion.SdkRutaReporte = ruta + archivo;
                    }                                
                    configuracion = controlFactura.configuracion;
                }

                string mensajeRespuesta;
                cambiarTextoEstatus("Iniciando proceso", Color.MediumSeaGreen);
                mensajeRespuesta = iniciarProceso();
                if (mensajeRespuesta.Trim().Length > 0)
                {
                    // No explicit terminarProceso here; finally does the closing.
                    respuesta.Mensage = mensajeRespuesta + " 0001-A";
                    return respuesta;
                }
                var seccionConError = false;


                if (controlFactura.proceso == ProcesoControlFactura.GENERAR_OTIMBRAR)
                {
                    cambiarTextoEstatus("Validando el cliente", Color.MediumSeaGreen);
                    // Only the first section's fiscal data is checked and registered as the
                    // client.
                    mensajeRespuesta = validarCliente(controlFactura.secciones.FirstOrDefault().documento);
                    if (mensajeRespuesta.Trim().Length > 0)
                    {
                        respuesta.Mensage = mensajeRespuesta;
                        return respuesta;
                    }

                    cambiarTextoEstatus("Validando productos", Color.MediumSeaGreen);
                    // Products missing from any section are registered before any section is
                    // generated.
                    mensajeRespuesta = validarProductos(controlFactura.secciones);
                    if (mensajeRespuesta.Trim().Length > 0)
                    {
                        respuesta.Mensage = mensajeRespuesta;
                        return respuesta;
                    }

                    foreach (var seccionFactura in controlFactura.secciones)
                    {
                        // Each section's result fields are reset first, so messages from an
                        // earlier run do not carry over.
                        seccionFactura.exito = false;
                        seccionFactura.mensaje = "";
                        seccionConError = false;
                        bool yaEstaTimbrada = false;

                        // Only unstamped sections try to delete an earlier SDK document; stamped
                        // ones go straight to generation.
                        if (!seccionFactura.documento.timbrado)
                        {

                            cambiarTextoEstatus("Eliminando documento para reemplazar", Color.MediumSeaGreen);
                            mensajeRespuesta = eliminarDocumento(seccionFactura.documento);
                            if (mensajeRespuesta.Trim().Length > 0)
                            {
                                // A delete failure whose text contains "130102" or "130130" sets
                                // yaEstaTimbrada and moves the section to the stamp-check path
                                // instead of counting as an error.
                                if (mensajeRespuesta.Contains("130102") || mensajeRespuesta.Contains("130130"))
                                {
                                    yaEstaTimbrada = true;
                                }
                                else
                                {
                                    respuesta.Mensage = mensajeRespuesta;
                                    seccionFactura.mensaje = respuesta.Mensage;
                                    seccionConError = true;
                                    if (!controlFactura.omitirMensajes)
                                    {
                                        return respuesta;
                                    }
                                    // With omitirMensajes set, the section goes on to generation
                                    // with idDocumento reset to 0.
                                    seccionFactura.documento.idDocumento = 0;
                                }

                            }
                        }
                        if (yaEstaTimbrada)
                        {
                            // Stamp status comes from SQL by section serie, folio parsed as Int32
                            // and the document's branch. If CESTADO equals
                            // EstadoFacturacion.TIMBRADO or CIMPRESO is 1, the stored CIDDOCUMENTO
                            // is adopted, the section is marked stamped and its files are produced
                            // again. A null result, or neither condition, leaves the section
                            // unstamped, and the final check reports it.
                            ValidacionTimbradoDTO validacion = reporteSqlModelo.validarTimbradoDocumento(seccionFactura.serie, Int32.Parse(seccionFactura.folio), seccionFactura.documento.idSucursal);
                            if (validacion != null)
                            {

                                if (validacion.CESTADO == (int)EstadoFacturacion.TIMBRADO || validacion.CIMPRESO == 1)
                                {
                                    seccionFactura.documento.idDocumento = validacion.CIDDOCUMENTO;
                                    seccionFactura.documento.timbrado = true;
                                    seccionFactura.timbrado = 1;
                                    mensajeRespuesta = generarFormatos(seccionFactura);
                                    if (mensajeRespuesta.Trim().Length > 0)
                                    {
                                        respuesta.Mensage = mensajeRespuesta + " 0013-GEN";
                                        seccionFactura.mensaje = respuesta.Mensage;
                                        seccionConError = true;
                                        if (!controlFactura.omitirMensajes)
                                        {
                                            return respuesta;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {

                            cambiarTextoEstatus("Generando documento", Color.MediumSeaGreen);
                            // esCuttingTools selects the four-decimal total comparison inside
                            // generation.
                            mensajeRespuesta = generacionDocumentoControlFactura(seccionFactura, controlFactura.esCuttingTools);
                            if (mensajeRespuesta.Trim().Length > 0)
                            {
                                respuesta.Mensage = mensajeRespuesta;
                                seccionFactura.mensaje = respuesta.Mensage;
                                seccionConError = true;
                                if (!controlFactura.omitirMensajes)
                                {
                                    return respuesta;
                                }
                            }

                        }

                        // The document is unlocked after each section, before the next one is
                        // searched.
                        mensajeRespuesta = desbloqueaDocumento();
                        if (mensajeRespuesta.Trim().Length > 0)
                        {
                            respuesta.Mensage = mensajeRespuesta + " 0013-A";
                            seccionFactura.mensaje = respuesta.Mensage;
                            seccionConError = true;
                            if (!controlFactura.omitirMensajes)
                            {
                                return respuesta;
                            }
                        }



                        // A section is marked successful only if seccionConError is still false
                        // after its steps.
                        if (!seccionConError)
                        {
                            seccionFactura.exito = true;
                            seccionFactura.mensaje = "Generación correcta";
                        }



                    }
                }
                else if (controlFactura.proceso == ProcesoControlFactura.SOLO_GENERAR_FORMATOS)
                {
                    foreach (var seccionFactura in controlFactura.secciones)
                    {
                        seccionConError = false;
                        // On a successful export, generarFormatos itself marks the section stamped
                        // and successful.
                        mensajeRespuesta = generarFormatos(seccionFactura);
                        if (mensajeRespuesta.Trim().Length > 0)
                        {
                            respuesta.Mensage = mensajeRespuesta + " 0013-GEN";
                            seccionFactura.mensaje = respuesta.Mensage;
                            seccionConError = true;
                            if (!controlFactura.omitirMensajes)
                            {
                                return respuesta;
                            }
                        }

                        if (!seccionConError)
                        {
                            seccionFactura.exito = true;
                            seccionFactura.mensaje = "Generación correcta";
                        }



                    }
                }



                // Exito starts at 1 and drops to 0 if any section's documento is still unstamped.
                // The message then lists every section's mensaje with an extra newline each: "a"
                // and "b" give "Errores encontrados:\na\n\nb\n".
                respuesta.Exito = 1;
                if (controlFactura.secciones.Where(x => !x.documento.timbrado).ToList().Count() > 0)
                {
                    respuesta.Exito = 0;
                    respuesta.Mensage = "Errores encontrados:\n" + String.Join("\n", controlFactura.secciones.Select(x => x.mensaje + "\n").ToList());
                }
                else
                {
                    respuesta.Mensage = "Proceso terminado correctamente";
                }

            }
            catch (Exception ex)
            {
                respuesta.Mensage = respuesta.Mensage + " " + ex.Message + " - " + ex.InnerException + "\n Ruta SDK: " + configuracion.SdkRutaEjecutables + "\n Error " + ex.StackTrace+"\nError Completo" + ex.Source;
            }
            finally
            {
                // Data is always the controlFactura, so per-section results reach the caller even
                // after an exception. The final status color follows Exito: MediumSeaGreen for 1,
                // IndianRed otherwise.
                respuesta.Data = controlFactura;
                terminarProceso();
                SetCurrentDirectory(LibPath);
                cambiarTextoEstatus("Proceso terminado", respuesta.Exito == 1 ? Color.MediumSeaGreen : Color.IndianRed);
            }

            return respuesta;
        }


        /// <summary>
        /// Section version of generacionDocumento, with the same creation, movement, total, count
        /// and emission steps. Products come from the section with cantidad and precio, and the
        /// document ID is not saved through the model. The SQL count uses the document's branch.
        /// The exported files are copied to a shared folder and returned on the section as Base64.
        /// </summary>
        private string generacionDocumentoControlFactura(SeccionFactura seccionFactura, bool esCuttingTools)
        {

            string cCodigoCliente = seccionFactura.documento.datosFiscales.idDatosFiscales.ToString();
            tDocumento tDatosDocumento = new tDocumento();
            tMovimiento tDatosMovimiento = new tMovimiento();
            StringBuilder sValor = new StringBuilder(255);
            StringBuilder sValorMonto = new StringBuilder(255);
            Int32 iIdDocumento = 0;
            Int32 iIdMovimiento = 0;
            string cSerie = configuracion.serie;
            double cFolio = (Convert.ToDouble(seccionFactura.documento.folio));
            string cCodAlmacen = "1";

            cambiarTextoEstatus("Buscando documento", Color.MediumSeaGreen);
            SdkResultado = ComercialSdk.fBuscarDocumento(configuracion.codigoConcepto, cSerie, cFolio.ToString());
            if (SdkResultado == 3)
            {
                cambiarTextoEstatus("Buscando cliente", Color.MediumSeaGreen);
                SdkResultado = ComercialSdk.fBuscaCteProv(cCodigoCliente);
                if (SdkResultado != 0)
                {
                    return "001 - Error al buscar el cliente - " + errorSDK(SdkResultado);
                }
                cambiarTextoEstatus("Editar cliente", Color.MediumSeaGreen);
                ComercialSdk.fEditaCteProv();
                SdkResultado = ComercialSdk.fSetDatoCteProv("CUSOCFDI", seccionFactura.documento.usoCfdi);
                SdkResultado = ComercialSdk.fSetDatoCteProv("CREGIMFISC", seccionFactura.documento.regimenFiscal);
                if (SdkResultado != 0)
                {
                    return "002 - Error al editar el cliente - " + errorSDK(SdkResultado);
                }
                SdkResultado = ComercialSdk.fGuardaCteProv();
                if (SdkResultado != 0)
                {
                    return "003 - error al guardar el cliente - " + errorSDK(SdkResultado);
                }


                StringBuilder error = new StringBuilder("004 - Error en el alta del documento");
                cambiarTextoEstatus("Alta del documento", Color.MediumSeaGreen);
                tDatosDocumento.aCodConcepto = configuracion.codigoConcepto;
                tDatosDocumento.aSerie = cSerie;
                tDatosDocumento.aFolio = cFolio;
                tDatosDocumento.aFecha = DateTime.Today.ToString("MM/dd/yyyy");
                tDatosDocumento.aCodigoCteProv = cCodigoCliente;
                tDatosDocumento.aSistemaOrigen = configuracion.sistemaOrigen;
                tDatosDocumento.aNumMoneda = 1;
                tDatosDocumento.aTipoCambio = 1;
                SdkResultado = ComercialSdk.fAltaDocumento(ref iIdDocumento, ref tDatosDocumento);
                if (SdkResultado != 0)
                {
                    error.Append("SdkDocumento.aCodConcepto -> " + tDatosDocumento.aCodConcepto + "\n");
                    error.Append("SdkDocumento.aSerie -> " + tDatosDocumento.aSerie + "\n");
                    error.Append("SdkDocumento.aFolio -> " + tDatosDocumento.aFolio.ToString() + "\n");
                    error.Append("SdkDocumento.aFecha -> " + tDatosDocumento.aFecha + "\n");
                    error.Append("SdkDocumento.aCodigoCteProv -> " + tDatosDocumento.aCodigoCteProv + "\n");
                    error.Append("SdkDocumento.aSistemaOrigen -> " + tDatosDocumento.aSistemaOrigen.ToString() + "\n");
                    error.Append("SdkDocumento.aNumMoneda -> " + tDatosDocumento.aNumMoneda.ToString() + "\n");
                    error.Append("SdkDocumento.aTipoCambio -> " + tDatosDocumento.aTipoCambio.ToString() + "\n");
                    EventLog.WriteEntry("Aplicación 'Ferretería Ejemplo' Facturación.", error.ToString(), EventLogEntryType.Information);
                    return "004 - Error en el alta del documento - " + errorSDK(SdkResultado);
                }
                ComercialSdk.fEditarDocumento();
                ComercialSdk.fSetDatoDocumento("CMETODOPAG", seccionFactura.documento.formaPago);
                ComercialSdk.fSetDatoDocumento("COBSERVACIONES", seccionFactura.documento.observaciones);
                if (seccionFactura.documento.metodoPago == "PUE")
                {
                    ComercialSdk.fSetDatoDocumento("CCANTPARCI", "1");
                }
                if (seccionFactura.documento.metodoPago == "PPD")
                {
                    ComercialSdk.fSetDatoDocumento("CCANTPARCI", "2");
                }
                if (Common.Utils.Listas.rfcGenericos().Contains(seccionFactura.documento.datosFiscales.rfc))
                {
                    if (seccionFactura.documento.razonSocialGenerica != null && seccionFactura.documento.razonSocialGenerica.Trim().Length > 0)
                    {
                        ComercialSdk.fSetDatoDocumento("CRAZONSOCIAL", seccionFactura.documento.razonSocialGenerica);
                        ComercialSdk.fSetDatoDocumento("CDESTINATARIO", seccionFactura.documento.razonSocialGenerica);
                    }

                }
                cambiarTextoEstatus("Guardando documento", Color.MediumSeaGreen);
                ComercialSdk.fGuardaDocumento();
            }

            SdkResultado = ComercialSdk.fBuscarDocumento(configuracion.codigoConcepto, cSerie, cFolio.ToString());
            if (SdkResultado != 0)
            {
                return "005 - Error al buscar el Documento  - " + errorSDK(SdkResultado);
            }
            SdkResultado = ComercialSdk.fLeeDatoDocumento("CIDDOCUMENTO", sValor, 255);
            if (SdkResultado != 0)
            {
                return "006 - Error al obtener el ID del documento - " + errorSDK(SdkResultado);
            }

            // Stored only on the section's documento in memory; nothing is saved here.
            seccionFactura.documento.idDocumento = int.Parse(sValor.ToString());


            cambiarTextoEstatus("Procesar productos", Color.MediumSeaGreen);
            int totalProductos = seccionFactura.productos.Count();
            int posActual = 0;
            foreach (var producto in seccionFactura.productos)
            {

                cambiarTextoEstatus($"Procesando producto [{++posActual} de {totalProductos}] - [{producto.codigoInterno} - {producto.descripcion}]", Color.MediumSeaGreen);
                tDatosMovimiento.aCodProdSer = producto.codigoInterno;
                tDatosMovimiento.aCodAlmacen = cCodAlmacen;
                tDatosMovimiento.aUnidades = producto.cantidad;
                tDatosMovimiento.aPrecio = producto.precio;

                SdkResultado = ComercialSdk.fAltaMovimiento(Convert.ToInt32(sValor.ToString()), ref iIdMovimiento, ref tDatosMovimiento);
                if (SdkResultado != 0)
                {
                    return $"008 - [PROD {producto.codigoInterno}] - " + errorSDK(SdkResultado);
                }


            }
            double montodocTimbrado = 0;
            cambiarTextoEstatus("Validando totales", Color.MediumSeaGreen);
            SdkResultado = ComercialSdk.fLeeDatoDocumento("CTOTAL", sValorMonto, 255);
            if (SdkResultado != 0)
            {
                return "006 - Error al obtener el monto del documento - " + errorSDK(SdkResultado);
            }

            if (!Double.TryParse(sValorMonto.ToString().Trim(), out montodocTimbrado))
            {
                return "007.2 - Monto de la FACTURA no válido:" + sValorMonto.ToString().Trim();
            }
            //MODIFICACIONES PARA GENERACION A 4 DECIMALES DE FACTURA DE CUTTING TOOLS y NO AFECTE A OTRAS FACTURAS
            if(esCuttingTools) {
                // With esCuttingTools, the system amount is truncated to two decimals while the
                // SDK total is rounded to four, and the two must be equal. For example, monto
                // 10.129 truncates to 10.12; an SDK total of 10.12 passes, but 10.1235 fails with
                // 007.4.
                if (Math.Truncate(seccionFactura.documento.monto * 100) / 100 != Math.Round(montodocTimbrado, 4))
                {
                    return $"007.4 - Montos distintos SISTEMA:{((Math.Truncate(seccionFactura.documento.monto * 100)/100).ToString("N4"))}, FACTURA:{Math.Round(montodocTimbrado, 4).ToString("N4")}";
                }

            }else
            {
                // Otherwise the same two-decimal rounding comparison as in generacionDocumento.
                if(Math.Round(seccionFactura.documento.monto, 2) != Math.Round(montodocTimbrado, 2)) {

                    return $"007.4 - Montos distintos SISTEMA:{Math.Round(seccionFactura.documento.monto, 2).ToString("N2")}, FACTURA:{Math.Round(montodocTimbrado, 2).ToString("N2")}";
                }
            }

            // The count check uses the documento's serie and folio, while the file names below use
            // the section's own serie and folio.
            ValidacionFacturaMontosDTO validacionTotales = reporteSqlModelo.validacionTotales(seccionFactura.documento.serie, seccionFactura.documento.folio.ToString(), seccionFactura.documento.idSucursal);
            if (validacionTotales == null)
            {
                return $"007.6 - No se pudo obtener información de los montos.";
            }
            if (validacionTotales.cuantosProductos != seccionFactura.productos.Count())
            {
                return $"007.8 - Número de productos distinto Contpaq:{validacionTotales.cuantosProductos}, Sistema:{seccionFactura.productos.Count()}.";
            };

            cambiarTextoEstatus("Emitiendo el documento", Color.MediumSeaGreen);
            SdkResultado = ComercialSdk.fEmitirDocumento(configuracion.codigoConcepto, configuracion.serie, Convert.ToDouble(seccionFactura.documento.folio), configuracion.passwordEmisor, "");
            if (SdkResultado != 0)
            {
                return "009 - Error al emitir el documento - " + errorSDK(SdkResultado);
            }


            #region Paso
            // The stamp flags are set on the section in memory only; the caller receives them
            // through Respuesta.Data.
            seccionFactura.documento.timbrado = true;
            seccionFactura.timbrado = 1;

            cambiarTextoEstatus("Generando archivo PDF", Color.MediumSeaGreen);
            SdkResultado = ComercialSdk.fEntregEnDiscoXML(configuracion.codigoConcepto, configuracion.serie, Convert.ToDouble(seccionFactura.documento.folio), 0, configuracion.SdkRutaReporte);

            if (SdkResultado != 0)
            {
                return "011 - Error al generar el XML - " + errorSDK(SdkResultado);
            }

            cambiarTextoEstatus("Generando archivo XML", Color.MediumSeaGreen);
            SdkResultado = ComercialSdk.fEntregEnDiscoXML(configuracion.codigoConcepto, configuracion.serie, Convert.ToDouble(seccionFactura.documento.folio), 1, configuracion.SdkRutaReporte);
      
            if (SdkResultado != 0)
            {
                return "012 - Error al generar el PDF - " + errorSDK(SdkResultado);
            }

            var pdf = "";
            var xml = "";

            // The base name is the section serie followed directly by the folio: serie "A" and
            // folio "120" give "A120". The source files sit in the XML_SDK folder under the
            // company path, and the copies go to a fixed shared folder.
            var rutaCopia = @"\\servidor.example\premium\cfdiPV\" +  seccionFactura.serie + seccionFactura.folio;
            var rutaContpaq = $@"{configuracion.SdkRutaEmpresa}\XML_SDK\" +  seccionFactura.serie + seccionFactura.folio;

            // An existing copy is deleted first, because File.Copy without the overwrite flag
            // throws when the target exists. A missing source file leaves the Base64 string empty.
            if (System.IO.File.Exists(rutaContpaq + ".pdf"))
            {
                if (System.IO.File.Exists(rutaCopia + ".pdf"))
                {
                    System.IO.File.Delete(rutaCopia + ".pdf");
                }
                System.IO.File.Copy(rutaContpaq + ".pdf", rutaCopia + ".pdf");
                if (System.IO.File.Exists(rutaCopia + ".pdf"))
                {
                    byte[] bytes = System.IO.File.ReadAllBytes(rutaCopia + ".pdf");
                    pdf = Convert.ToBase64String(bytes);
                }
            }


            if (System.IO.File.Exists(rutaContpaq + ".xml"))
            {
                if (System.IO.File.Exists(rutaCopia + ".xml"))
                {
                    System.IO.File.Delete(rutaCopia + ".xml");
                }
                System.IO.File.Copy(rutaContpaq + ".xml", rutaCopia + ".xml");
                if (System.IO.File.Exists(rutaCopia + ".xml"))
                {
                    byte[] bytes = System.IO.File.ReadAllBytes(rutaCopia + ".xml");
                    xml = Convert.ToBase64String(bytes);
                }
            }

            seccionFactura.PdfBase64 = pdf;
            seccionFactura.XmlBase64 = xml;
            // documentosGenerados turns true only when both files were found and read.
            if (xml.Trim().Length > 0 && pdf.Trim().Length > 0)
            {
                seccionFactura.documento.documentosGenerados = true;
            }
            #endregion
            return "";
        }

        /// <summary>
        /// Exports both formats for an already stamped section, copies them to the shared folder
        /// and returns them as Base64. It then marks the section as stamped and successful in
        /// memory. Unlike generacionFormatos, it does not search the document first.
        /// </summary>
        private string generarFormatos(SeccionFactura seccionFactura)
        {
            cambiarTextoEstatus("Generando archivo PDF", Color.MediumSeaGreen);


            SdkResultado = ComercialSdk.fEntregEnDiscoXML(configuracion.codigoConcepto, configuracion.serie, Convert.ToDouble(seccionFactura.documento.folio), 0, configuracion.SdkRutaReporte);

            if (SdkResultado != 0)
            {
                return "011 - Error al generar el XML - " + errorSDK(SdkResultado);
            }

            cambiarTextoEstatus("Generando archivo XML", Color.MediumSeaGreen);
            SdkResultado = ComercialSdk.fEntregEnDiscoXML(configuracion.codigoConcepto, configuracion.serie, Convert.ToDouble(seccionFactura.documento.folio), 1, configuracion.SdkRutaReporte);
            if (SdkResultado != 0)
            {
                return "012 - Error al generar el PDF - " + errorSDK(SdkResultado);
            }

            var pdf = "";
            var xml = "";

            var rutaCopia = @"\\servidor.example\premium\cfdiPV\" + seccionFactura.serie + seccionFactura.folio;
            var rutaContpaq = $@"{configuracion.SdkRutaEmpresa}\XML_SDK\" + seccionFactura.serie + seccionFactura.folio;

            if (System.IO.File.Exists(rutaContpaq + ".pdf"))
            {
                if (System.IO.File.Exists(rutaCopia + ".pdf"))
                {
                    System.IO.File.Delete(rutaCopia + ".pdf");
                }
                System.IO.File.Copy(rutaContpaq + ".pdf", rutaCopia + ".pdf");
                if (System.IO.File.Exists(rutaCopia + ".pdf"))
                {
                    byte[] bytes = System.IO.File.ReadAllBytes(rutaCopia + ".pdf");
                    pdf = Convert.ToBase64String(bytes);
                }
            }


            if (System.IO.File.Exists(rutaContpaq + ".xml"))
            {
                if (System.IO.File.Exists(rutaCopia + ".xml"))
                {
                    System.IO.File.Delete(rutaCopia + ".xml");
                }
                System.IO.File.Copy(rutaContpaq + ".xml", rutaCopia + ".xml");
                if (System.IO.File.Exists(rutaCopia + ".xml"))
                {
                    byte[] bytes = System.IO.File.ReadAllBytes(rutaCopia + ".xml");
                    xml = Convert.ToBase64String(bytes);
                }
            }

            seccionFactura.PdfBase64 = pdf;
            seccionFactura.XmlBase64 = xml;
            if (xml.Trim().Length > 0 && pdf.Trim().Length > 0)
            {
                seccionFactura.documento.documentosGenerados = true;
            }
            // These flags are set after every successful export, even when a file was missing and
            // documentosGenerados stayed false.
            seccionFactura.exito = true;
            seccionFactura.documento.timbrado = true;
            seccionFactura.timbrado = 1;

            return "";
        }

        /// <summary>
        /// Same checks and messages as GenerarFormatos for a single Documento, using
        /// generacionFormatos. No file copy or Base64 step is involved.
        /// </summary>
        public Respuesta GenerarFormatosControlFactura(Documento documento, bool esRegenerar)
        {

            inicializar();
            Respuesta respuesta = new Respuesta();

            try
            {
                documento = obtenerSerieFolio(documento);
                if (documento == null)
                {
                    respuesta.Mensage = "No se pudo obtener la información del comprobante";
                    return respuesta;
                }

                if (!documento.timbrado)
                {
                    respuesta.Mensage = "El elemento no encuentra timbrado, no es posible continuar.";
                    return respuesta;
                }

                if (documento.documentosGenerados && !esRegenerar)
                {
                    respuesta.Mensage = "El elemento ya tiene los formatos generados, no es posible continuar.";
                    return respuesta;
                }

                string mensajeRespuesta = iniciarProceso();
                if (mensajeRespuesta.Trim().Length > 0)
                {
                    terminarProceso();
                    respuesta.Mensage = mensajeRespuesta + " 0031-A";
                    return respuesta;
                }

                mensajeRespuesta = generacionFormatos(documento);
                respuesta.Data = documento;
                if (mensajeRespuesta.Trim().Length > 0)
                {
                    respuesta.Mensage = mensajeRespuesta;
                    terminarProceso();
                    return respuesta;
                }

                mensajeRespuesta = terminarProceso();
                if (mensajeRespuesta.Trim().Length > 0)
                {
                    respuesta.Mensage = mensajeRespuesta + " 0031-C";
                    return respuesta;
                }
                respuesta.Exito = 1;
                respuesta.Mensage = "Formatos generados correctamente";


            }
            catch (Exception ex)
            {
                respuesta.Mensage = respuesta.Mensage + " " + ex.Message + " - " + ex.InnerException + "\n Ruta SDK: " + configuracion.SdkRutaEjecutables + "\n Error " + ex.StackTrace;
                terminarProceso();
            }
            finally
            {
                desbloqueaDocumento();
                SetCurrentDirectory(LibPath);
            }
            respuesta.Data = documento;
            return respuesta;
        }

        /// <summary>
        /// Registers or updates a client from the request's DatosFiscales in its own SDK session.
        /// The path merge runs whenever a local configuration loaded, without any signalR flag. A
        /// null request report path is handled by keeping an empty file name.
        /// </summary>
        public Respuesta GuardarDatosFiscalesControlFactura(ControlFactura controlFactura)
        {
            inicializar();
            Respuesta respuesta = new Respuesta();
            try
            {

                if (configuracion != null)
                {
                    var archivo = "";
                    if (controlFactura.configuracion.SdkRutaReporte != null) {
                       archivo=Path.GetFileName(controlFactura.configuracion.SdkRutaReporte) ?? "";
                    }
                    
                    var ruta = (Path.GetDirectoryName(configuracion.SdkRutaReporte)) + "\\";
                    controlFactura.configuracion.SdkRutaComprobantes = configuracion.SdkRutaComprobantes;
                    controlFactura.configuracion.SdkRutaEjecutables = configuracion.SdkRutaEjecutables;
                    controlFactura.configuracion.SdkRutaReporte = ruta + archivo;
                }
                // From here the request's configuration drives the session, including the company
                // path, SDK user and password used by iniciarProceso.
                configuracion = controlFactura.configuracion;


                string mensajeRespuesta = iniciarProceso();
                if (mensajeRespuesta.Trim().Length > 0)
                {
                    terminarProceso();
                    respuesta.Mensage = mensajeRespuesta + " 0001-A";
                    return respuesta;
                }

                mensajeRespuesta = guardadoDatosFiscales(controlFactura.datosFiscales);
                if (mensajeRespuesta.Trim().Length > 0)
                {
                    respuesta.Mensage = mensajeRespuesta;
                    terminarProceso();
                    return respuesta;
                }
                cambiarTextoEstatus("Terminando proceso", Color.MediumSeaGreen);
                mensajeRespuesta = terminarProceso();
                if (mensajeRespuesta.Trim().Length > 0)
                {
                    respuesta.Mensage = mensajeRespuesta + " 0001-C";
                    return respuesta;
                }
                respuesta.Data = controlFactura;
                respuesta.Exito = 1;
                respuesta.Mensage = "El cliente se registró de manera correcta";
                cambiarTextoEstatus("Proceso Terminado", Color.MediumSeaGreen);
            }
            catch (Exception ex)
            {
                respuesta.Mensage = respuesta.Mensage + " " + ex.Message + " - " + ex.InnerException + "\n Ruta SDK: " + configuracion.SdkRutaEjecutables + "\n Error " + ex.StackTrace;
                terminarProceso();
            }
            finally
            {
                // Status is sent before unlocking, with a color chosen from Exito.
                cambiarTextoEstatus("Proceso terminado", respuesta.Exito == 1 ? Color.MediumSeaGreen : Color.IndianRed);
                desbloqueaDocumento();
                SetCurrentDirectory(LibPath);
            }

            return respuesta;
        }

        /// <summary>
        /// Same insert-or-edit logic and client code rule as guardadoCliente, working on
        /// DatosFiscales directly and reporting each step.
        /// </summary>
        private string guardadoDatosFiscales(DatosFiscales datosFiscales)
        {
            tCteProv tDatosCliente = new tCteProv();
            int iIdCliente = 0;

            tDatosCliente.cCodigoCliente = datosFiscales.idDatosFiscales.ToString();
            tDatosCliente.cRazonSocial = datosFiscales.nombreRazonSocial;
            tDatosCliente.cRFC = datosFiscales.rfc;
            tDatosCliente.cNombreMoneda = "Peso Mexicano";
            tDatosCliente.cTipoCliente = 1;
            cambiarTextoEstatus("Buscando cliente", Color.MediumSeaGreen);
            SdkResultado = ComercialSdk.fBuscaCteProv(tDatosCliente.cCodigoCliente);
            if (SdkResultado != 0)
            {
                cambiarTextoEstatus("Alta de cliente", Color.MediumSeaGreen);
                SdkResultado = ComercialSdk.fAltaCteProv(ref iIdCliente, ref tDatosCliente);
                if (SdkResultado != 0)
                {
                    return "0001-G Error al guardar el Cliente " + errorSDK(SdkResultado);
                }
                else
                {
                    return editaDatosFiscales(datosFiscales, false);
                }
            }
            else
            {
                return editaDatosFiscales(datosFiscales, true);
            }
        }

        /// <summary>
        /// Same field writes and save as editaCliente, read from DatosFiscales, followed by the
        /// address step.
        /// </summary>
        private string editaDatosFiscales(DatosFiscales datosFiscales, bool vieneDeEditar)
        {
            string cCodigoCliente = datosFiscales.idDatosFiscales.ToString();
            string cNombreCliente = datosFiscales.nombreRazonSocial;
            string cRFC = datosFiscales.rfc;
            cambiarTextoEstatus("Buscando cliente para editar", Color.MediumSeaGreen);
            SdkResultado = ComercialSdk.fBuscaCteProv(cCodigoCliente);
            if (SdkResultado != 0)
            {
                return "0006-G " + errorSDK(SdkResultado);
            }
            SdkResultado = ComercialSdk.fEditaCteProv();
            if (SdkResultado != 0)
            {
                return "0007-G " + errorSDK(SdkResultado);
            }
            SdkResultado = ComercialSdk.fSetDatoCteProv("CRAZONSOCIAL", cNombreCliente);
            SdkResultado = ComercialSdk.fSetDatoCteProv("CRFC", cRFC);
            SdkResultado = ComercialSdk.fSetDatoCteProv("CREGIMFISC", datosFiscales.regimenFiscal);
            SdkResultado = ComercialSdk.fSetDatoCteProv("CUSOCFDI", datosFiscales.usoCfdi);
            SdkResultado = ComercialSdk.fSetDatoCteProv("CEMAIL1", datosFiscales.correo);
            SdkResultado = ComercialSdk.fSetDatoCteProv("CEMAIL2", datosFiscales.correo2);
            SdkResultado = ComercialSdk.fSetDatoCteProv("CEMAIL3", datosFiscales.correo3);
            SdkResultado = ComercialSdk.fGuardaCteProv();
            if (SdkResultado != 0)
            {
                return "0008-G " + errorSDK(SdkResultado);
            }
            cambiarTextoEstatus("Guardar domicilio del cliente", Color.MediumSeaGreen);
            string mensaje = guardarDomicilioDatosFiscales(datosFiscales, vieneDeEditar);
            if (mensaje.Trim().Length > 0)
            {
                return mensaje;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Same flow as guardarDomicilioFiscalCliente, with status messages. It creates the address
        /// when missing, then always searches, edits and saves it.
        /// </summary>
        private string guardarDomicilioDatosFiscales(DatosFiscales datosFiscales, bool vieneDeEditar)
        {
            tDireccion tDatosDireccion = new tDireccion();
            Int32 iIdCliteDirecc = 1;
            cambiarTextoEstatus("Buscar cliente", Color.MediumSeaGreen);
            SdkResultado = ComercialSdk.fBuscaCteProv(datosFiscales.idDatosFiscales.ToString());
            if (SdkResultado != 0)
            {
                return "0002-G " + errorSDK(SdkResultado);
            }

            bool direccionEncontrada = true;

            if (vieneDeEditar)
            {
                cambiarTextoEstatus("Buscar direccion del cliente", Color.MediumSeaGreen);
                SdkResultado = ComercialSdk.fBuscaDireccionCteProv(datosFiscales.idDatosFiscales.ToString(), 0);
                if (SdkResultado != 0)
                {
                    direccionEncontrada = false;
                }
            }

            if (!vieneDeEditar || !direccionEncontrada)
            {
                tDatosDireccion.cCodCteProv = datosFiscales.idDatosFiscales.ToString();
                tDatosDireccion.cTipoCatalogo = (int)TIPO_CATALOGO.CLIENTES_PROVEEDORES;
                tDatosDireccion.cTipoDireccion = (int)TIPO_DIRECCION.DIRECCION_INICIALIZDA;
                tDatosDireccion.cPais = datosFiscales.pais.descripcion;
                tDatosDireccion.cCodigoPostal = datosFiscales.codigoPostal;
                tDatosDireccion.cEstado = datosFiscales.estado.descripcion;
                tDatosDireccion.cCiudad = datosFiscales.ciudad.descripcion;
                tDatosDireccion.cColonia = datosFiscales.colonia;
                tDatosDireccion.cNombreCalle = datosFiscales.calle;
                tDatosDireccion.cNumeroExterior = datosFiscales.numeroExterior;
                tDatosDireccion.cNumeroInterior = datosFiscales.numeroInterior;
                tDatosDireccion.cEmail = datosFiscales.correo;
                SdkResultado = ComercialSdk.fAltaDireccion(ref iIdCliteDirecc, ref tDatosDireccion);
                if (SdkResultado != 0)
                {
                    return "0003-G " + errorSDK(SdkResultado);
                }
            }



            SdkResultado = ComercialSdk.fBuscaDireccionCteProv(datosFiscales.idDatosFiscales.ToString(), 0);
            if (SdkResultado != 0)
            {
                return "0004-G " + errorSDK(SdkResultado);
            }
            cambiarTextoEstatus("Editando direccion del cliente", Color.MediumSeaGreen);
            SdkResultado = ComercialSdk.fEditaDireccion();
            if (SdkResultado != 0)
            {
                return "0001-5 " + errorSDK(SdkResultado);
            }

            ComercialSdk.fSetDatoDireccion("CMUNICIPIO", datosFiscales.municipio.descripcion);
            ComercialSdk.fSetDatoDireccion("CTELEFONO1", datosFiscales.telefono);
            if (vieneDeEditar)
            {
                ComercialSdk.fSetDatoDireccion("CESTADO", datosFiscales.estado.descripcion);
                ComercialSdk.fSetDatoDireccion("CCIUDAD", datosFiscales.ciudad.descripcion);
                ComercialSdk.fSetDatoDireccion("CMUNICIPIO", datosFiscales.municipio.descripcion);
                ComercialSdk.fSetDatoDireccion("CCOLONIA", datosFiscales.colonia);
                ComercialSdk.fSetDatoDireccion("CCODIGOPOSTAL", datosFiscales.codigoPostal);
                ComercialSdk.fSetDatoDireccion("CNOMBRECALLE", datosFiscales.calle);
                ComercialSdk.fSetDatoDireccion("CNUMEROEXTERIOR", datosFiscales.numeroExterior);
                ComercialSdk.fSetDatoDireccion("CNUMEROINTERIOR", datosFiscales.numeroInterior);
                ComercialSdk.fSetDatoDireccion("CEMAIL", datosFiscales.correo);

            }
            cambiarTextoEstatus("Guardando direccion del cliente", Color.MediumSeaGreen);
            SdkResultado = ComercialSdk.fGuardaDireccion();
            if (SdkResultado != 0)
            {
                return "0006-G " + errorSDK(SdkResultado);
            }
            return "";
        }
        #endregion

        #region FUNCIONES_GUARDAR_PRODUCTOS

        /// <summary>
        /// Flattens all sections' product codes into SQL string literals, doubling any single quote
        /// and turning null into an empty literal; for example, AB'C becomes 'AB''C'. The missing
        /// codes returned for the first section's branch are quoted the same way to fetch their
        /// data. Each is registered in the SDK, stopping at the first failure. An empty batch gives
        /// an empty list, so the first-section lookup runs only when at least one product exists.
        /// </summary>
        private string validarProductos(List<SeccionFactura> secciones)
        {
            cambiarTextoEstatus("Validando productos existentes", Color.MediumSeaGreen);

            string errores = "";
            List<string> productosValidar = secciones
                .SelectMany(seccion => seccion.productos)
                .Select(producto => "'" + (producto.codigoInterno ?? "").Replace("'", "''") + "'").ToList();
            if (productosValidar!=null && productosValidar.Count() > 0)
            {                
                List<string> productosIncorrectos = reporteSqlModelo.validarProductosExistentes(productosValidar,secciones.FirstOrDefault().documento.idSucursal);
                if (productosIncorrectos != null && productosIncorrectos.Count()>0)
                {
                    List<ProductosNoExistentesSqlDTO>  productosSqlIncorrectos = cFDIComprobanteModelo.obtenerProductosNoExistentes(productosIncorrectos.Select(x=>"'"+(x ?? "").Replace("'", "''")+"'").ToList());
                    if(productosSqlIncorrectos != null && productosSqlIncorrectos.Count()>0)
                    foreach (var producto in productosSqlIncorrectos) {

                        errores = GuardarProductoNoExistente(producto);
                        if (errores.Trim().Length > 0)
                        {
                            return errores;
                        }
                    }
                }
                
            }
            return errores;
        }
        /// <summary>
        /// Turns any exception, such as a failed Int32.Parse of the unit ID, into "Alta de Producto
        /// &lt;code&gt; - &lt;message&gt;" instead of letting it reach facturarControlFactura's
        /// catch.
        /// </summary>
        public string GuardarProductoNoExistente(ProductosNoExistentesSqlDTO producto)
        {
            string resultado = "";
            try
            {

                resultado = guardadoProductoNoExistente(producto);
                if (resultado.Trim().Length > 0)
                {
                    return resultado;
                }
            }
            catch (Exception ex)
            {
                return "Alta de Producto " + producto.codigoInterno + " - " + ex.Message;
            }
            return resultado;

        }
        /// <summary>
        /// Same insert-or-edit flow as guardadoProducto, except the unit code arrives as a plain
        /// string on the DTO.
        /// </summary>
        private string guardadoProductoNoExistente(ProductosNoExistentesSqlDTO producto)
        {
            tProducto tDatosProducto = new tProducto();
            int iIdProducto = 0;

            tDatosProducto.cCodigoProducto = producto.codigoInterno;
            tDatosProducto.cNombreProducto = producto.descripcion;
            tDatosProducto.cCodigoUnidadBase = producto.unidad;
            tDatosProducto.cControlExistencia = 1;
            tDatosProducto.cTipoProducto = 1;
            tDatosProducto.cFechaAltaProducto = DateTime.Today.ToString("MM/dd/yyyy");
            SdkResultado = ComercialSdk.fBuscaProducto(tDatosProducto.cCodigoProducto);
            if (SdkResultado != 0)
            {
                SdkResultado = ComercialSdk.fAltaProducto(ref iIdProducto, ref tDatosProducto);
                if (SdkResultado != 0)
                {
                    return "0001 - GP - Error al dar de alta el producto " + errorSDK(SdkResultado);
                }
                SdkResultado = ComercialSdk.fEditaProducto();
                if (SdkResultado != 0)
                {
                    return "0002 - GP - Error al editar el producto " + errorSDK(SdkResultado);
                }
                SdkResultado = ComercialSdk.fSetDatoProducto("CCLAVESAT", producto.codigoFiscal);
                if (SdkResultado != 0)
                {
                    return "0003 - GP - Error al setear la clave sat al producto " + errorSDK(SdkResultado);
                }
                SdkResultado = ComercialSdk.fGuardaProducto();
                if (SdkResultado != 0)
                {
                    return "0004 - GP - Error al guardar el producto " + errorSDK(SdkResultado);
                }

            }
            else
            {
                return editarProductoNoExistente(producto);
            }
            return "";
        }
        /// <summary>
        /// Same as editarProducto for the DTO. The unit code is resolved to CIDUNIDAD and zero is
        /// rejected, then name, base unit and SAT key are saved.
        /// </summary>
        private string editarProductoNoExistente(ProductosNoExistentesSqlDTO producto)
        {
            string cCodigoProducto = producto.codigoInterno;
            string cNombreProducto = producto.descripcion;
            StringBuilder cValor = new StringBuilder(255);
            Int32 iIdUnidad = 0;
            SdkResultado = ComercialSdk.fBuscaUnidad(producto.unidad);
            if (SdkResultado != 0)
            {
                return "0005 - GP - Error al obtner la informacion de la unidad del producto " + errorSDK(SdkResultado);
            }
            SdkResultado = ComercialSdk.fLeeDatoUnidad("CIDUNIDAD", cValor, 255);
            if (SdkResultado != 0)
            {
                return "0006 - GP - Error al obtener el ID de la unidad " + errorSDK(SdkResultado);
            }
            iIdUnidad = Int32.Parse(cValor.ToString());
            if (iIdUnidad == 0)
            {
                return "0007 - GP - Error al obtener el ID de la unidad (CERO) " + errorSDK(SdkResultado);
            }
            SdkResultado = ComercialSdk.fBuscaProducto(cCodigoProducto);
            if (SdkResultado != 0)
            {
                return "0008 - GP - Error al buscar el producto " + errorSDK(SdkResultado);

            }
            SdkResultado = ComercialSdk.fEditaProducto();
            if (SdkResultado != 0)
            {
                return "0009 - GP - Error al editar el producto " + errorSDK(SdkResultado);
            }
            SdkResultado = ComercialSdk.fSetDatoProducto("CNOMBREPRODUCTO", cNombreProducto);
            SdkResultado = ComercialSdk.fSetDatoProducto("CIDUNIDADBASE", iIdUnidad.ToString());
            SdkResultado = ComercialSdk.fSetDatoProducto("CCLAVESAT", producto.codigoFiscal);
            SdkResultado = ComercialSdk.fGuardaProducto();
            if (SdkResultado != 0)
            {
                return "0010 - GP - Error al guardar el producto " + errorSDK(SdkResultado);
            }
            return "";

        }

        #endregion
    }
}
