/*
 * Builds a device object for a WSDL address by scanning the DLLs beside the executing assembly for
 * a concrete IIDeviceFactory whose CanCreate accepts that address, then handing the call to its
 * Create or CreateLabViewWrapper. The FinderResult overloads first ask the found endpoint for its
 * identification through PMS.GetDeviceIdentification. They parse the WSDL it reports as an
 * absolute Uri and pass it to the Uri overload of the same name. Nothing is cached: every call
 * loads and scans the directory again, and failures surface as ArgumentNullException,
 * InvalidOperationException or DeviceException.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using SeltaNia.DeviceFinder;
using SeltaNia.Factory.API;

namespace SeltaNia.Factory
{
    public static class DeviceFactory
    {
        /// <summary>
        /// Uses the first candidate whose CanCreate returns true. When two factories accept the
        /// same WSDL, which one is used depends on the order GetFiles returns the files and the
        /// order of types within each assembly.
        /// </summary>
        public static SiLADevice Create(PMS pms, Uri wsdl, TimeSpan extraTimeout, string customDeviceId, string lockId)
        {
            if (pms == null)
            {
                throw new ArgumentNullException(nameof(pms));
            }

            if (wsdl == null)
            {
                throw new ArgumentNullException(nameof(wsdl));
            }

            IIDeviceFactory factory = null;
            // The search directory is the folder holding this assembly's file, not the working
            // directory, so factory DLLs have to be deployed beside it.
            var directory = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            foreach (var file in directory.GetFiles("*.dll"))
            {
                // The inner break only leaves the type loop; this check ends the file loop once a
                // factory has been chosen.
                if (factory != null)
                {
                    break;
                }

                try
                {
                    // LoadFile and GetTypes run at once, so a bad file throws inside this try;
                    // only the Where filter is deferred and is re-run by Any and by foreach.
                    // IsAssignableFrom also matches the interface itself and abstract classes,
                    // which the check below drops.
                    var factoryTypes = Assembly.LoadFile(file.FullName)
                            .GetTypes()
                            .Where(x => typeof(IIDeviceFactory).IsAssignableFrom(x))
                        ;
                    if (factoryTypes.Any())
                    {
                        foreach (var type in factoryTypes)
                        {
                            if (!type.IsInterface && !type.IsAbstract)
                            {
                                IIDeviceFactory candidate;
                                try
                                {
                                    // A type without a public parameterless constructor throws
                                    // MissingMethodException and is skipped. Any other exception
                                    // from the constructor or from CanCreate is not caught here or
                                    // by the outer filter and leaves this method.
                                    candidate = Activator.CreateInstance(type) as IIDeviceFactory;
                                }
                                catch (MissingMethodException)
                                {
                                    continue;
                                }

                                if (candidate != null && candidate.CanCreate(wsdl))
                                {
                                    factory = candidate;
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception e) when (e is BadImageFormatException || e is ReflectionTypeLoadException)
                {
                    // If not .Net, or its types cannot be loaded, ignore
                }
            }

            // Reached when the folder has no DLLs or when no loaded type accepted the WSDL.
            if (factory == null)
            {
                throw new InvalidOperationException("Could not find factory assembly.");
            }

			return factory.Create(pms, wsdl, extraTimeout, customDeviceId, lockId);
        }

        /// <summary>
        /// Follows the same scan and selection rules as the Create overload taking a Uri, but
        /// returns the chosen factory's CreateLabViewWrapper result.
        /// </summary>
        public static SiLADevice CreateLabViewWrapper(PMS pms, Uri wsdl, TimeSpan extraTimeout, string customDeviceId, string lockId)
        {
            if (pms == null)
            {
                throw new ArgumentNullException(nameof(pms));
            }

            if (wsdl == null)
            {
                throw new ArgumentNullException(nameof(wsdl));
            }

            IIDeviceFactory factory = null;
            var directory = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            foreach (var file in directory.GetFiles("*.dll"))
            {
                if (factory != null)
                {
                    break;
                }

                try
                {
                    var factoryTypes = Assembly.LoadFile(file.FullName)
                            .GetTypes()
                            .Where(x => typeof(IIDeviceFactory).IsAssignableFrom(x))
                        ;
                    if (factoryTypes.Any())
                    {
                        foreach (var type in factoryTypes)
                        {
                            if (!type.IsInterface && !type.IsAbstract)
                            {
                                IIDeviceFactory candidate;
                                try
                                {
                                    candidate = Activator.CreateInstance(type) as IIDeviceFactory;
                                }
                                catch (MissingMethodException)
                                {
                                    continue;
                                }

                                if (candidate != null && candidate.CanCreate(wsdl))
                                {
                                    factory = candidate;
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception e) when (e is BadImageFormatException || e is ReflectionTypeLoadException)
                {
                    // If not .Net, or its types cannot be loaded, ignore
                }
            }

            if (factory == null)
            {
                throw new InvalidOperationException("Could not find factory assembly.");
            }

			return factory.CreateLabViewWrapper(pms, wsdl, extraTimeout, customDeviceId, lockId);
        }

        /// <summary>
        /// The identification request goes to the finder result's IPv4 address and SOAP port with
        /// lockId and a timeout of 5000. It is made through the static PMS method, so the passed
        /// pms is only forwarded to the Uri overload.
        /// </summary>
        public static SiLADevice Create(PMS pms, FinderResult finderResult, TimeSpan extraTimeout, string customDeviceId, string lockId)
        {
            if (pms == null)
            {
                throw new ArgumentNullException(nameof(pms));
            }

            if (finderResult == null)
            {
                throw new ArgumentNullException(nameof(finderResult));
            }

            const int timeout = 5000;
			DeviceIdentification description;
			SiLAReturnValue returnValue = PMS.GetDeviceIdentification(finderResult.IPv4Address, finderResult.SoapServicePort, lockId, out description, timeout);

            // Any code other than Success becomes a DeviceException whose message puts the code
            // and the device's message on a new line.
            if (returnValue.ReturnCode != ReturnCode.Success)
            {
                throw new DeviceException(
                    $"Unexpected SiLA Return Code:\n{returnValue.ReturnCode} {returnValue.Message}");
            }

            // A Success code alone is not relied on to fill the out parameter, so a null
            // description is rejected separately.
            if (description == null)
            {
                throw new DeviceException("Parameter deviceDescription is null.");
            }
                
            Uri wsdl;
            // TryCreate with UriKind.Absolute returns false for a null, empty or relative Wsdl
            // string, which ends in the DeviceException below.
            if (Uri.TryCreate(description.Wsdl, UriKind.Absolute, out wsdl))
            {
                return Create(pms, wsdl, extraTimeout, customDeviceId, lockId);
            }

            throw new DeviceException("Invalid deviceDescription Wsdl parameter.");
        }

        /// <summary>
        /// Asks the device for its WSDL exactly as the FinderResult Create overload does, then ends
        /// in the Uri overload of CreateLabViewWrapper.
        /// </summary>
        public static SiLADevice CreateLabViewWrapper(PMS pms, FinderResult finderResult, TimeSpan extraTimeout, string customDeviceId, string lockId)
        {
            if (pms == null)
            {
                throw new ArgumentNullException(nameof(pms));
            }

            if (finderResult == null)
            {
                throw new ArgumentNullException(nameof(finderResult));
            }

            const int timeout = 5000;
            DeviceIdentification description;
            SiLAReturnValue returnValue = PMS.GetDeviceIdentification(finderResult.IPv4Address, finderResult.SoapServicePort, lockId, out description, timeout);

            if (returnValue.ReturnCode != ReturnCode.Success)
            {
                throw new DeviceException(
                    $"Unexpected SiLA Return Code:\n{returnValue.ReturnCode} {returnValue.Message}");
            }

            if (description == null)
            {
                throw new DeviceException("Parameter deviceDescription is null.");
            }

            Uri wsdl;
            if (Uri.TryCreate(description.Wsdl, UriKind.Absolute, out wsdl))
            {
                return CreateLabViewWrapper(pms, wsdl, extraTimeout, customDeviceId, lockId);
            }

            throw new DeviceException("Invalid deviceDescription Wsdl parameter.");
        }
    }
}
