using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Bratetia
{
	/// <summary>
	/// Clase Invoker.
	/// method:				SetControlPropertie
	/// Summary:			Hace la llamada a la propiedad correspondiente para no recibir el mensaje Multithreading
	///						al ejecutarse la aplicación desde un Thread. Esta clase es estática.
	/// Parámetros de entrada: control -> ocntrol a invocar.
	///						   propName -> propiedad del control a cambiar.
	///						   val -> valor que tomará la propiedad.
	/// Parámetros de salida:  SetValue -> Establece la propiedad del control.
	///						   Invoke -> traslada a la aplicación principal donde reside control.
	///		Las llamadas que se hacen con los métodos  Invoke y BeginInvoke en un control de Windows Forms, es para 
	///		comunicarse con el hilo (thread) que tiene esa aplicación. Esto es necesario porque la comunicación con los Objetos de la Interfaz de usuario (UI) y los procedimientos no desencadenados por una acción directa del usuario o de la aplicación, como los diferentes Threads que se pueden desencadenar en un proceso, están bloqueadas por defecto para evitar mensajes de MultiThreading.
	///	</summary>
	
	public class Invoker
	{
		delegate void SetValueDelegate(object obj, object val);
		/// <summary>
		/// Sets a property by name through TypeDescriptor. From another thread the call is queued
		/// and returns before the value is set. On the UI thread the value is set and repainted at
		/// once.
		/// </summary>
		public static void SetControlProperty(Control ctrl, string propName, object val)
		{
			// An unknown property name yields null here, and the next use of prop then throws.
			PropertyDescriptor prop = TypeDescriptor.GetProperties(ctrl)[propName];
			if (ctrl.InvokeRequired)
			{
				Delegate d = new SetValueDelegate(prop.SetValue);
				// Both posts run in order on the UI thread, so Update repaints after the new value
				// is applied.
				ctrl.BeginInvoke(d, new object[] {ctrl, val});
                //ENVIAR UN MENSAJE A WINDOWS PARA QUE ACTUALICE EL FORMULARIO Y EL CONTROL CORESPONDIENTE
				ctrl.BeginInvoke(new MethodInvoker(ctrl.Update));
			}
			else
			{
				prop.SetValue(ctrl, val);
				ctrl.Update();
			}
		}

	}
}
