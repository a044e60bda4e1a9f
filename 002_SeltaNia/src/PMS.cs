/*
 * Tracks connected lab devices, opens connections from WSDL addresses or finder results, and runs
 * one local HTTP event receiver that routes incoming status, response and data events.
 * Construction first checks that XML serializers load, then may require a signed license from the
 * registry before it hooks power and network-address notifications. Connected devices live in one
 * list guarded by a lock; Connect adds them, and they are removed when a device raises Disposed.
 * Starting the receiver picks a network adapter and an IPv4 address and builds the listen URI;
 * only after a successful start does it subscribe the event-routing handlers, which
 * StopEventReceiver removes again.
 */
using SeltaNia.API;
using SeltaNia.Connection;
using SeltaNia.DeviceFinder;
using SeltaNia.Events;
using SeltaNia.Factory;
using SeltaNia.Response;
using SeltaNia.Utilities;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading;
using System.Xml;
using Utilities;

namespace SeltaNia
{
	public sealed class PMS : IConnect
	{
		/// <summary>
		/// Shared by Connect, Device_Disposed, the status-event router and ConnectedDevices; every
		/// access goes through _lockDevices.
		/// </summary>
		readonly List<ISiLADevice> _devices = new List<ISiLADevice>();
		readonly EventBridge _bridge = EventBridge.GetInstance();
		readonly object _lockDevices = new object();
		/// <summary>
		/// Compared byte by byte with the calling assembly's public key in the constructor; a match
		/// on a verified caller skips the license check.
		/// </summary>
		static readonly IReadOnlyList<byte> welnenixPublicKey = new byte[] { /* strong-name public key placeholder */ };
		/// <summary>
		/// Adapter the receiver was started on. It stays null until StartEventReceiver succeeds
		/// with an adapter, and while it is null the address-change handler does nothing.
		/// </summary>
		NetworkInterface _eventReceiverNic;
		/// <summary>
		/// Port used when StartEventReceiver gets no explicit port.
		/// </summary>
		ushort _eventReceiverAutoPort = 7071;
		/// <summary>
		/// The default is 8 * 1024 * 1024 = 8,388,608 bytes; the value is passed unchanged to
		/// EventReceiver.Start, so a null is forwarded as well.
		/// </summary>
		public int? EventReceiverMaxReceivedMessageSize { get; set; } = 8 * 1024 * 1024;
		ProxySetting _proxyConfiguration = ProxySetting.SystemDefault;
		/// <summary>
		/// RSA public key in XML form that CheckLicense uses to verify the license signature.
		/// </summary>
		const string _rsaPub = "<RSAKeyValue><Modulus>3KxEGGTH+RUlV2JnNpQS7Fn8toBH5POiW1TeE+px11iJTai5j1hlqQSOclM0vNgswyNG7gWSygU9EBVVuqedqwqR7bdfW2Rf2hk4T24B97KQdrg/nFs2N0yn4tG9Hd/viGb4Zyyxhs91Tc+NmGGFD+8eHilTX+uYyqTDeQdpb4U=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

		/// <summary>
		/// Raised asynchronously, with a null sender, for responses that the event bridge reports
		/// as unregistered.
		/// </summary>
		public event EventHandler<UncertainResponseEventArgs> UncertainResponseEvent;

		/// <summary>
		/// Raised asynchronously when a status event matches no connected device that is in an
		/// error or reset state.
		/// </summary>
		public event EventHandler<UncertainStatusEventArgs> UncertainStatusEvent;

		/// <summary>
		/// Raised asynchronously, with a null sender, for data events that the bridge reports as
		/// unregistered.
		/// </summary>
		public event EventHandler<UncertainDataEventArgs> UncertainDataEvent;

		/// <summary>
		/// Raised from the network-change handler when the first non-loopback IPv4 address of the
		/// receiver adapter changes.
		/// </summary>
		public event EventHandler<AddressChangedEventArgs> OnEventReceiverAddressChanged;

		public PMS()
		{
			// Runs before the license check, so any exception it throws aborts construction before
			// any system event is subscribed.
			Serializer.AssertCanLoadXmlSerializers(typeof(ResponseData));

			var assem1 = Assembly.GetEntryAssembly();
            var assem2 = Assembly.GetExecutingAssembly();
            // The calling assembly is the one that invoked this constructor, and only it is
            // checked below.
            var assem3 = Assembly.GetCallingAssembly();

			var verified = false;
			// Outside Mono, the strong-name signature of the calling assembly's file is checked
			// through the runtime's strong-name interface, and a return of 0 marks it verified. On
			// Mono the check is skipped and the caller counts as verified.
			if (Type.GetType("Mono.Runtime") == null)
			{
				var clrStrongName = (IClrStrongName)RuntimeEnvironment.GetRuntimeInterfaceAsObject(new Guid("B79B0ACD-F5CD-409b-B5A5-A16244610B92"), new Guid("9FD93CCF-3280-4391-B3A9-96E1CDE77C8D"));

				if (clrStrongName.StrongNameSignatureVerificationEx(assem3.Location, true, out _) == 0)
				{
					verified = true;
				}
			}
			else
			{
				verified = true;
			}

			// The license check runs unless the caller is verified and also carries exactly
			// welnenixPublicKey; for example, an unsigned caller keeps this true and must pass
			// CheckLicense.
			var hasWELNENIXPubKey = true;
			if (verified && assem3.GetName().GetPublicKey().SequenceEqual(welnenixPublicKey))
			{
				hasWELNENIXPubKey = false;
			}

			// A failed license becomes a NotSupportedException that carries CheckLicense's
			// message, so no system events are subscribed.
			if (hasWELNENIXPubKey && CheckLicense(out var error) == false)
			{
				throw new NotSupportedException("CheckLicense: " + error);
			}

			// These static system events keep a reference to this instance for as long as the
			// handlers stay attached.
			SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
			NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
        }

		/// <summary>
		/// Reads a signed XML license string from HKLM under WOW6432Node, verifies its signature
		/// with _rsaPub, then applies the optional domain constraint. Every failure returns false
		/// with a message in error instead of throwing; success sets error to an empty string.
		/// </summary>
		bool CheckLicense(out string error)
		{
			RegistryKey rk;
			try
			{
				// Opening can throw, for example without access rights; a missing key returns null
				// and is handled below.
				rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\SELNOVIK GmbH\SeltaNia");
			}
			catch(Exception e)
			{
				error = e.Message;
				return false;
			}

			if (rk == null)
			{
				error = "SeltaNia key not found.";
				return false;
			}

			// Only string values count; a value of any other registry type reads as null here.
			var lic = rk.GetValue("lic") as string;
			if (lic == null)
			{
				error = "Lic value not found.";
				return false;
			}

			var doc = new XmlDocument();

			try
			{
				// Whitespace is kept because the signature covers the document as it was signed,
				// and dropping whitespace nodes would change the digested content.
				doc.PreserveWhitespace = true;
				doc.LoadXml(lic);

				using (var x = new RSACryptoServiceProvider())
				{
					x.FromXmlString(_rsaPub);
					// Exceptions from VerifyXml, such as no Signature element or several, land in
					// the catch below and become the error text.
					if (VerifyXml(doc, x) == false)
					{
						error = "Invalid lic";
						return false;
					}
				}
			}
			catch(Exception e)
			{
				error = e.Message;
				return false;
			}

			var machineNodes = doc.GetElementsByTagName("machine");
			var domainNodes  = doc.GetElementsByTagName("domain");

			bool machineOK = false;
			bool domainOK = false;

            // Missing machine constraint means "valid for all machines"
            if (machineNodes.Count == 0)
			{
				machineOK = true;
			}

			// Missing domain constraint means "valid for all domains"
			if (domainNodes.Count == 0)
			{
				domainOK = true;
			}
			// One domain element whose inner text equals Environment.UserDomainName, ignoring
			// case, is enough; for example, elements LAB and Office pass on a machine in domain
			// lab.
			if (domainNodes.Count > 0)
			{
				foreach (var i in domainNodes)
				{
					if (string.Equals(((XmlNode)i).InnerXml, Environment.UserDomainName, StringComparison.OrdinalIgnoreCase))
					{
						domainOK = true;
					}
				}
			}

			if (machineOK == false || domainOK == false)
			{
				error = "Not licensed.";
				return false;
			}

			error = "";
			return true;
		}

		/// <summary>
		/// Checks the document's single Signature element against the given RSA key. Null arguments
		/// throw ArgumentException, zero or several Signature elements throw
		/// CryptographicException, and only a signature that fails the check returns false.
		/// </summary>
		public static bool VerifyXml(XmlDocument xmlDoc, RSA key)
		{
			if (xmlDoc == null)
			{
				throw new ArgumentException("xmlDoc");
			}
			if (key == null)
			{
				throw new ArgumentException("key");
			}
			SignedXml signedXml = new SignedXml(xmlDoc);
			// Elements are matched by qualified name, so only unprefixed Signature elements are
			// counted.
			XmlNodeList nodeList = xmlDoc.GetElementsByTagName("Signature");

			if (nodeList.Count <= 0)
			{
				throw new CryptographicException("Verification failed: No Signature was found in the document.");
			}

			if (nodeList.Count >= 2)
			{
				throw new CryptographicException("Verification failed: More that one signature was found for the document.");
			}

			// Load the first <signature> node.  
			signedXml.LoadXml((XmlElement)nodeList[0]);

			// Check the signature and return the result.
			return signedXml.CheckSignature(key);
		}

		/// <summary>
		/// Fires on address changes from any adapter. It looks up the receiver adapter again by Id
		/// and compares the first non-loopback IPv4 address that the fresh instance reports with
		/// the one the stored instance reports. If they differ, it stores the fresh instance and
		/// raises OnEventReceiverAddressChanged. A missing adapter, or one without such an address,
		/// ends the method silently.
		/// </summary>
		void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
		{
			if(_eventReceiverNic == null)
			{
				return;
			}

			var nics = NetworkInterface.GetAllNetworkInterfaces();
			NetworkInterface n = null;
			foreach(var i in nics)
			{
				if(i.Id == _eventReceiverNic.Id)
				{
					n = i;
					break;
				}
			}

			if(n == null)
			{
				return;
			}

			var p = n.GetIPProperties();
			var currentIp = "127.0.0.1";

			try
			{
				currentIp = p.UnicastAddresses
					.Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork && IPAddress.IsLoopback(x.Address) == false)
					.Select(x => x.Address.ToString()).First();
			}
			catch(InvalidOperationException)
			{
				// First throws InvalidOperationException when no address qualifies; that case is
				// treated as nothing to report.
				return;
			}
			catch(Exception)
			{
				throw;
			}

			p = _eventReceiverNic.GetIPProperties();
			var oldIp = "127.0.0.1";
			try
			{
				oldIp = p.UnicastAddresses
					.Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork && IPAddress.IsLoopback(x.Address) == false)
					.Select(x => x.Address.ToString()).First();
			}
			catch(InvalidOperationException)
			{
				return;
			}
			catch(Exception)
			{
				throw;
			}

			if(string.Equals(oldIp, currentIp, StringComparison.OrdinalIgnoreCase) == false)
			{
				_eventReceiverNic = n;

				OnEventReceiverAddressChanged?.Invoke(this, new AddressChangedEventArgs { OldIp = oldIp, NewIp = currentIp });
			}
		}

		void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
		{
			switch (e.Mode)
			{
				case PowerModes.Resume:
				break;
				case PowerModes.StatusChange:
					break;

				case PowerModes.Suspend:
					break;
			}
		}

		public bool CacheAssembly { get; set; } = false;


		public ushort EventReceiverAutoPort
		{
			get
			{
				return _eventReceiverAutoPort;
			}
			set
			{
				// 0 is rejected here; the ushort type already caps values at 65535.
				if (value == 0)
				{
					throw new ArgumentOutOfRangeException("value", "Valid range: [1; 65535]");
				}
				_eventReceiverAutoPort = value;
			}
		}

		/// <summary>
		/// Set only on the receiver thread in _StartEventReceiver and cleared by StopEventReceiver.
		/// </summary>
		public Uri EventReceiverUri { get; private set; }

		/// <summary>
		/// If still null at receiver start, it is filled with the receiver's URI string; a value
		/// set beforehand is kept.
		/// </summary>
		public string PMSId { get; set; }

		public bool EventReceiverBindAdapter { get; set; } = false;

		/// <summary>
		/// Only disposes the device, and null is ignored; the list entry is removed in
		/// Device_Disposed, which Connect subscribed to the device's Disposed event.
		/// </summary>
		public void Disconnect(ISiLADevice device)
		{
			device?.Dispose();
		}

		public ReadOnlyCollection<ISiLADevice> ConnectedDevices
		{
			// Copies the list under the lock, so callers can enumerate the result while devices
			// connect or dispose.
			get { lock (_lockDevices) return _devices.ToList().AsReadOnly(); }
		}

		/// <summary>
		/// Adding the same device twice lists it and subscribes the handler twice, so a single
		/// Disposed event runs the handler twice and removes both entries.
		/// </summary>
		void IConnect.Connect(ISiLADevice device)
		{
			if (device == null)
			{
				throw new ArgumentNullException(nameof(device));
			}

			lock (_lockDevices)
			{
				device.Disposed += Device_Disposed;
				_devices.Add(device);
			}
		}

		/// <summary>
		/// Generates and inspects a service assembly from a WSDL address without creating or
		/// registering a device. Only absolute file or http URIs are accepted, so https is
		/// rejected. It fails when the contract is not supported or when a connected device already
		/// uses the same endpoint.
		/// </summary>
		void IConnect.Connect(Uri wsdlUri, out Assembly assembly, out string contractName, out OperationDescriptionCollection operations, out ServiceEndpoint endPoint)
		{
			if (wsdlUri.IsAbsoluteUri == false)
			{
				throw new ConnectException("Only absolute Uri is supported.");
			}

			if ((wsdlUri.IsFile || wsdlUri.Scheme == Uri.UriSchemeHttp) == false)
			{
				throw new ConnectException("Only HTTP Uri scheme is supported.");
			}

			try
			{
				assembly = GetAssembly(wsdlUri, CacheAssembly, out operations, out endPoint, out _, out contractName, out _);

				// The duplicate check runs after generation, so an endpoint that is already
				// connected is reported only after the WSDL has been processed.
				lock (_lockDevices)
				{
					foreach (var i in _devices)
					{
						if (i.DeviceEndpointUri.Equals(endPoint.ListenUri))
						{
							throw new ConnectException($"Device at enpoint {endPoint.ListenUri} is already connected:\n{i.DeviceName}");
						}
					}
				}
			}
			catch (ConnectException)
			{
				// A ConnectException passes through unchanged; any other exception, including
				// NotSupportedException from GetAssembly, is wrapped with its message.
				throw;
			}
			catch (Exception e)
			{
				throw new ConnectException(e.Message, e);
			}
		}

		/// <summary>
		/// Same as the next overload, but with a fixed extra timeout of 20 seconds.
		/// </summary>
		ISiLADevice IConnect.Connect(Uri wsdl, string customDeviceId, string lockId)
		{
			if (wsdl.IsAbsoluteUri == false)
			{
				throw new ConnectException("Only absolute Uri is supported.");
			}

			try
			{
				return DeviceFactory.Create(this, wsdl, TimeSpan.FromSeconds(20), customDeviceId, lockId);
			}
			catch (Exception)
			{
				throw;
			}
		}

		ISiLADevice IConnect.Connect(Uri wsdl, TimeSpan extraTimeout, string customDeviceId, string lockId)
		{
			if (wsdl.IsAbsoluteUri == false)
			{
				throw new ConnectException("Only absolute Uri is supported.");
			}

			try
			{
				return DeviceFactory.Create(this, wsdl, extraTimeout, customDeviceId, lockId);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// This overload does no Uri checks; the finder result goes straight to the factory.
		/// </summary>
		ISiLADevice IConnect.Connect(FinderResult finderResult, TimeSpan extraTimeout, string customDeviceId, string lockId)
		{
			try
			{
				return DeviceFactory.Create(this, finderResult, extraTimeout, customDeviceId, lockId);
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Builds the service assembly through WSDLCodeGenerator and exposes its contract. Only two
		/// exact contract names, compared case-sensitively, are accepted; any other name throws
		/// NotSupportedException after the out values have been set.
		/// </summary>
		static Assembly GetAssembly(Uri wsdlUri, bool cache, out OperationDescriptionCollection operations, out ServiceEndpoint endPoint, out Binding binding, out string contractName, out string nameSpace)
		{
			var assembly = WSDLCodeGenerator.GetServiceAssembly(wsdlUri, cache, out ContractDescription contractDescr, out endPoint, out binding, out string name);

			operations      = contractDescr.Operations;
			contractName    = contractDescr.Name;
			nameSpace       = contractDescr.Namespace;

			var supported = false;
			if (string.Equals("SelnovikSCILA", contractName, StringComparison.Ordinal) == true)
			{
				supported = true;
			}
			if (string.Equals("SelnovikSiLAServiceProvider", contractName, StringComparison.Ordinal) == true)
			{
				supported = true;
			}

			if (supported == false)
			{
				throw new NotSupportedException("Not supported.");
			}

			return assembly;
		}

		/// <summary>
		/// The sender must be the device itself; List.Remove drops the first equal entry and
		/// ignores devices that are not listed.
		/// </summary>
		void Device_Disposed(object sender, EventArgs e)
		{
			lock (_lockDevices)
			{
				_devices.Remove((ISiLADevice)sender);
			}
		}

		/// <summary>
		/// The default set is wired Ethernet only.
		/// </summary>
		public NetworkInterface[] GetSupportedNICs()
		{
			return SupportedNICs(NetworkInterfaceTypes.WiredEthernet);
		}

		public NetworkInterface[] GetSupportedNICs(NetworkInterfaceTypes types)
		{
			return SupportedNICs(types);
		}

		public static NetworkInterface[] SupportedNICs()
		{
			return SupportedNICs(NetworkInterfaceTypes.WiredEthernet);
		}

		/// <summary>
		/// Collects adapters by flag. Wired means IPv4 Ethernet adapters that pass
		/// ConnectorPresent, virtual means the remaining IPv4 Ethernet adapters, WiFi means IPv4
		/// wireless adapters and VPN means IPv4 PPP adapters. Results come in the order wired,
		/// WiFi, VPN, virtual, with duplicates removed.
		/// </summary>
		public static NetworkInterface[] SupportedNICs(NetworkInterfaceTypes types)
		{
			// Only 0 is rejected; any nonzero value passes, even one holding only flags not
			// handled below, which yields an empty array.
			if (types == 0)
			{
				throw new ArgumentException("At least one flag has to be set.", nameof(types));
			}

			var nics = new NetworkInterface[0];
			try
			{
				// If enumeration throws NetworkInformationException, the array stays empty and no
				// adapters are returned.
				nics = NetworkInterface.GetAllNetworkInterfaces();
			}
			catch (NetworkInformationException)
			{
			}
			catch (Exception)
			{
				throw;
			}

			IEnumerable<NetworkInterface> ethernetNICs = null;
			if ((types & NetworkInterfaceTypes.WiredEthernet) == NetworkInterfaceTypes.WiredEthernet)
			{
				ethernetNICs = nics.Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Ethernet && x.Supports(NetworkInterfaceComponent.IPv4));
				ethernetNICs = ethernetNICs.Where(x => x.ConnectorPresent());
			}

			IEnumerable<NetworkInterface> virtNICs = Enumerable.Empty<NetworkInterface>();
			if ((types & NetworkInterfaceTypes.VirtualEthernet) == NetworkInterfaceTypes.VirtualEthernet)
			{
				virtNICs = nics.Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Ethernet && x.Supports(NetworkInterfaceComponent.IPv4));
				// Virtual is the complement of wired within IPv4 Ethernet. For example, with two
				// such adapters where only one has a connector, Wired|VirtualEthernet yields both
				// adapters, and VirtualEthernet alone yields the one without a connector.
				if (ethernetNICs != null)
				{
					virtNICs = virtNICs.Except(ethernetNICs);
				}
				else
				{
					var connected = virtNICs.Where(x => x.ConnectorPresent());
					virtNICs = virtNICs.Except(connected);
				}
			}
			ethernetNICs = ethernetNICs ?? Enumerable.Empty<NetworkInterface>();

			IEnumerable<NetworkInterface> wifiNICs = Enumerable.Empty<NetworkInterface>();
			if ((types & NetworkInterfaceTypes.WiFi) == NetworkInterfaceTypes.WiFi)
			{
				wifiNICs = nics.Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 && x.Supports(NetworkInterfaceComponent.IPv4));
			}

			IEnumerable<NetworkInterface> vpnNICs = Enumerable.Empty<NetworkInterface>();
			if ((types & NetworkInterfaceTypes.Vpn) == NetworkInterfaceTypes.Vpn)
			{
				vpnNICs = nics.Where(x => x.NetworkInterfaceType == NetworkInterfaceType.Ppp && x.Supports(NetworkInterfaceComponent.IPv4));
			}

			// The queries are deferred and run only here; Distinct removes any adapter that
			// appears in more than one set.
			nics = ethernetNICs.Concat(wifiNICs).Concat(vpnNICs).Concat(virtNICs).Distinct().ToArray();
			return nics;
		}

		/// <summary>
		/// Returns null both when no adapter has the Id and when several do, because Single throws
		/// InvalidOperationException in both cases; a failed enumeration also yields null through
		/// the empty array.
		/// </summary>
		public static NetworkInterface GetNIC(string nicId)
		{
			if (nicId == null)
			{
				throw new ArgumentNullException(nameof(nicId));
			}

			NetworkInterface[] nics = null;
			try
			{
				nics = NetworkInterface.GetAllNetworkInterfaces();
			}
			catch (NetworkInformationException)
			{
				nics = new NetworkInterface[0];
			}
			catch (Exception)
			{
				throw;
			}

			try
			{
				return nics.Where(x => x.Id == nicId).Single();
			}
			catch (InvalidOperationException)
			{
				return null;
			}
			catch (Exception)
			{
				throw;
			}
		}

		public static string GetLocation()
		{
			return System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		}

		/// <summary>
		/// Returns false for unknown, duplicate or null ids, and also when enumeration fails.
		/// </summary>
		public static bool IsWifi(string nicId)
		{
			NetworkInterface[] nics = null;
			try
			{
				nics = NetworkInterface.GetAllNetworkInterfaces();
			}
			catch (NetworkInformationException)
			{
				nics = new NetworkInterface[0];
			}
			catch (Exception)
			{
				throw;
			}

			NetworkInterface nic;
			try
			{
				nic = nics.Where(x => x.Id == nicId).Single();
				if(nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
				{
					return true;
				}

				return false;
			}
			catch (InvalidOperationException)
			{
				return false;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Index into the adapter's non-loopback IPv4 addresses in the order they are reported; 0
		/// takes the first.
		/// </summary>
		public int IpAddressIndex { get; set; } = 0;

		public Uri StartEventReceiver()
		{
			return StartEventReceiver(null, null, null);
		}

		public Uri StartEventReceiver(string nicId)
		{
			return StartEventReceiver(nicId, null, null);
		}

		/// <summary>
		/// With no NIC id, it picks a wired adapter and calls itself with that adapter's id. With
		/// an id, it takes the adapter's IPv4 address at IpAddressIndex, builds an http URI whose
		/// port defaults to EventReceiverAutoPort, starts the receiver and remembers the adapter
		/// for address-change tracking.
		/// </summary>
		public Uri StartEventReceiver(string nicId, ushort? port, string path)
		{
			if(port != null)
			{
				if(port == 0)
				{
					throw new ArgumentOutOfRangeException("port", "Valid range: [1; 65535]");
				}
			}

			if (nicId == null)
			{
				// no NIC provided, choose Wired-Ethernet NIC

				var phys = GetSupportedNICs(NetworkInterfaceTypes.WiredEthernet);

				// A single wired adapter is used whatever its operational status.
				if(phys != null && phys.Length == 1) 
				{
					return StartEventReceiver(phys[0].Id, port, path);
				}

				if(phys == null || phys.Length == 0)
				{
					throw new EventReceiverException("No supported physical wired network interface found.");
				}

				try
				{
					// Several wired adapters are narrowed to those that are Up, and exactly one
					// must remain; zero or several Up adapters both end in the exception below.
					var nic = phys.Where(x => x.OperationalStatus == OperationalStatus.Up).Single();
					return StartEventReceiver(nic.Id, port, path);
				}
				catch (InvalidOperationException)
				{
					throw new EventReceiverException("Multiple supported physical wired network interfaces found.");
				}
			}
			else
			{
				// Start EventReceiver at provided NIC

				if (nicId.Length == 0)
				{
					throw new ArgumentException("Empty string.", nameof(nicId));
				}

				var nic = GetNIC(nicId);
				if (nic == null)
				{
					throw new EventReceiverException("NIC '" + nicId + "' not found.");
				}

				var p = nic.GetIPProperties();
				var addr = "127.0.0.1";

				try
				{
					var ips = p.UnicastAddresses.Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork && IPAddress.IsLoopback(x.Address) == false).Select(x => x.Address.ToString()).ToArray();
					if (ips.Length == 0)
					{
						throw new EventReceiverException("Could not determine IPv4 adress of NIC '" + nicId + "'.");
					}

					try
					{
						// A negative or too large index throws IndexOutOfRangeException, which is
						// turned into EventReceiverException; for example, index 1 fails when the
						// adapter has one address.
						addr = ips[IpAddressIndex];
					}
					catch (IndexOutOfRangeException)
					{
						throw new EventReceiverException("IpAddressIndex out of range for '" + nicId + "'.");
					}
				}
				catch (InvalidOperationException e)
				{
					throw new EventReceiverException("Could not determine IPv4 adress of NIC '" + nicId + "'.", e);
				}
				catch (Exception)
				{
					throw;
				}

				var b = new UriBuilder();
				b.Scheme = "http";
				b.Host = addr;
				b.Port = port ?? EventReceiverAutoPort;
				b.Path = path;

                _StartEventReceiver(b.Uri);

				// Set only after a successful start, so a failed start leaves the previous adapter
				// in place.
				_eventReceiverNic = nic;
				return EventReceiverUri;
			}
		}

		/// <summary>
		/// Starts at a caller-given URI without touching _eventReceiverNic, so address-change
		/// tracking keeps whatever adapter was stored before.
		/// </summary>
		public Uri StartEventReceiver(Uri eventReceiverUri)
		{
            _StartEventReceiver(eventReceiverUri);
            return EventReceiverUri;
		}

		/// <summary>
		/// Loads the events serializer assembly from this library's directory, then starts
		/// EventReceiver on a new thread and blocks on Join until that thread ends. An exception
		/// from the thread is captured and rethrown here as EventReceiverException. The
		/// event-routing handlers are subscribed only after a successful start.
		/// </summary>
		void _StartEventReceiver(Uri eventReceiverUri)
        {
            try
			{
				// The file must sit next to the assembly that contains PMS; if it cannot be
				// loaded, the exception leaves this method before the receiver starts.
				Assembly.LoadFrom(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetAssembly(typeof(PMS)).Location), "SeltaNia.Events.XmlSerializers.dll"));
			}
			catch(Exception)
			{
				throw;
			}

			Exception e = null;
			var thread = new Thread(() =>
			{
				try
				{
					EventReceiver.Start(
						eventReceiverUri,
						EventReceiverMaxReceivedMessageSize,
						EventReceiverBindAdapter);

					if (PMSId == null)
					{
						PMSId = EventReceiver.EventReceiverUri;
					}

					// The URI is taken from what the receiver reports, not from the argument.
					EventReceiverUri = new Uri(EventReceiver.EventReceiverUri);
				}
				catch (Exception ee)
				{
					e = ee;
				}
			});
			thread.Start();
			// Join ensures that e and the properties set on the thread are read only after the
			// thread has finished.
			thread.Join();
			if (e != null)
			{
				throw new EventReceiverException(e.Message, e);
			}

			EventReceiver.StatusEventInvoked += EventReceiver_StatusEventInvoked;
			_bridge.UnregisteredResponseEvent += Bridge_UnregisteredResponseEvent;
			_bridge.UnregisteredDataEvent += Bridge_UnregisteredDataEvent;
		}

		public string EventReceiverNicId => _eventReceiverNic?.Id;

        public void StopEventReceiver()
		{
			// The handlers are removed first, so no events are routed even if Stop throws; the
			// adapter and URI are cleared only when Stop succeeds.
			EventReceiver.StatusEventInvoked -= EventReceiver_StatusEventInvoked;
			_bridge.UnregisteredResponseEvent -= Bridge_UnregisteredResponseEvent;
			_bridge.UnregisteredDataEvent -= Bridge_UnregisteredDataEvent;

			try
			{
				EventReceiver.Stop();
				_eventReceiverNic = null;
				EventReceiverUri = null;
			}
			catch (Exception e)
			{
				throw new EventReceiverException(e.Message, e);
			}
		}

		public bool EventReceiverStatus => EventReceiver.IsStarted;


		/// <summary>
		/// Queries a device's status before connecting; ip must not be null, and the timeout
		/// defaults to 5000.
		/// </summary>
		public Status PreConnectGetStatus(IPAddress ip, int webServicePort, int webRequestTimeout = 5000)
		{
			if (ip == null)
			{
				throw new ArgumentNullException(nameof(ip));
			}

			return PreConnect.InvokeGetStatus(ip, webServicePort, webRequestTimeout, false);
		}

		public SiLAReturnValue PreConnectGetDeviceIdentification(IPAddress ip, int webServicePort, string lockId, out DeviceIdentification deviceDespcription, int webRequestTimeout = 5000)
		{
			if (ip == null)
			{
				throw new ArgumentNullException(nameof(ip));
			}

			return PreConnect.InvokeGetDeviceIdentification(ip, webServicePort, lockId, webRequestTimeout, out deviceDespcription, false);
		}

		/// <summary>
		/// Static counterpart of PreConnectGetStatus, with the same arguments.
		/// </summary>
		public static Status GetStatus(IPAddress ip, int webServicePort, int webRequestTimeout = 5000)
		{
			if (ip == null)
			{
				throw new ArgumentNullException(nameof(ip));
			}

			return PreConnect.InvokeGetStatus(ip, webServicePort, webRequestTimeout, false);
		}

		/// <summary>
		/// Also passes the service path and namespace to PreConnect.
		/// </summary>
		public static Status GetStatus(IPAddress ip, int webServicePort, string path, string nameSpace, int webRequestTimeout = 5000)
		{
			if (ip == null)
			{
				throw new ArgumentNullException(nameof(ip));
			}

			return PreConnect.InvokeGetStatus(ip, webServicePort, path, nameSpace, webRequestTimeout, false);
		}

		public static SiLAReturnValue GetDeviceIdentification(IPAddress ip, int webServicePort, string lockId, out DeviceIdentification deviceDespcription, int webRequestTimeout = 5000)
		{
			if (ip == null)
			{
				throw new ArgumentNullException(nameof(ip));
			}

			return PreConnect.InvokeGetDeviceIdentification(ip, webServicePort, lockId, webRequestTimeout, out deviceDespcription, false);
		}

		public static SiLAReturnValue GetDeviceIdentification(IPAddress ip, int webServicePort, string path, string nameSpace, string lockId, out DeviceIdentification deviceDespcription, int webRequestTimeout = 5000)
		{
			if (ip == null)
			{
				throw new ArgumentNullException(nameof(ip));
			}

			return PreConnect.InvokeGetDeviceIdentification(ip, webServicePort, path, nameSpace, lockId, webRequestTimeout, out deviceDespcription, false);
		}

		/// <summary>
		/// The setter changes WebRequest.DefaultWebProxy for the whole process, not just this
		/// instance. Custom requires Proxy to be assigned first, and later changes to Proxy take
		/// effect only when Custom is set again. Values outside the three cases are stored without
		/// changing the proxy.
		/// </summary>
		public ProxySetting ProxyConfiguration
		{
			get
			{
				return _proxyConfiguration;
			}
			set
			{
				switch (value)
				{
				case ProxySetting.None:
					WebRequest.DefaultWebProxy = null;
					break;
				case ProxySetting.SystemDefault:
					WebRequest.DefaultWebProxy = WebRequest.GetSystemWebProxy();
					break;
				case ProxySetting.Custom:
					if (Proxy == null)
					{
						throw new InvalidOperationException("Proxy property cannot be null.");
					}
					WebRequest.DefaultWebProxy = Proxy;
					break;
				}

				_proxyConfiguration = value;
			}
		}

		public IWebProxy Proxy { get; set; }
		
		/// <summary>
		/// Handles responses the bridge could not match and forwards them without blocking the
		/// bridge's thread.
		/// </summary>
		void Bridge_UnregisteredResponseEvent(int requestId, SiLAReturnValue returnValue, ResponseData responseData)
		{
			// BeginInvoke needs a single target, so one Action runs all handlers off this thread.
			new Action(() => UncertainResponseEvent?.Invoke(null, new UncertainResponseEventArgs {
				RequestID = requestId,
				ReturnValue = returnValue,
				ResponseData = responseData
			})).BeginInvoke(null, null);
		}

		/// <summary>
		/// Same pattern for data events; the event args field DavaValue carries the data.
		/// </summary>
		void Bridge_UnregisteredDataEvent(int requestId, ResponseData dataValue)
		{
			new Action(() => UncertainDataEvent?.Invoke(null, new UncertainDataEventArgs {
				RequestID = requestId,
				DavaValue = dataValue
			})).BeginInvoke(null, null);
		}

		/// <summary>
		/// Routes a status event from the receiver. A connected device in the StandstillError or
		/// ResetInvoked state with a matching DeviceId receives it, and the method returns true.
		/// Otherwise, if UncertainStatusEvent has handlers, that event is raised asynchronously and
		/// false is returned; with no handlers the result is null.
		/// </summary>
		bool? EventReceiver_StatusEventInvoked(string deviceId, SiLAReturnValue returnValue, EventDescription eventDescription)
		{
			var found = false;

			lock (_lockDevices)
			{				
				foreach (var i in _devices)
				{
					// Devices in any other state are skipped, even when their id matches.
					if (i.DeviceState == DeviceState.StandstillError || i.DeviceState == DeviceState.ResetInvoked) 
					{
						if (i.DeviceId == deviceId)
						{
							// The device is cast to the concrete SiLADevice, so any other
							// ISiLADevice implementation throws InvalidCastException here while
							// the lock is held.
							found = true;
							((SiLADevice)i).InvokeStatusEvent(returnValue, eventDescription);
							return true;
						}
					}
				}
			}

			if (found == false && UncertainStatusEvent != null)
			{
				new Action(() => UncertainStatusEvent?.Invoke(null, new UncertainStatusEventArgs {
					DeviceId = deviceId,
					ReturnValue = returnValue,
					EventDescription = eventDescription
				})).BeginInvoke(null, null);

				return false;
			}
			return null;
		}
	}
}
