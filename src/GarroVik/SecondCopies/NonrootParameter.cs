/*
 * Holds a timestamp and two port numbers as plain settable integers, with no range checks,
 * defaults beyond zero or behavior.
 */
using GarroVikBusiness.Helpers;
using GarroVikBusinessAgent;


using Foundation;
using System.Net.Sockets;
using System.Net.Http;
using GarroVikBusiness.Models;
using System.Security.Cryptography;
using ADBUtilty;
using GarroVik.Debug;

namespace GarroVik
{
	public class NonrootParameter
	{
		public int Timestamp { get; set; }
		public int GlobalPort {get; set;}
		public int LocalPort {get; set;}
	}
}
