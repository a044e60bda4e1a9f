/*
 * Returns a service client for a device in one of two ways. The FinderResult and Uri overloads
 * scan the DLLs beside the executing assembly for a concrete IServiceFactory that accepts their
 * input. The ISiLADevice overload instead asks a device implementing IIServiceFactory for its
 * client. In the scanning overloads, the first candidate whose CanCreate returns true is used, and
 * types lacking a public parameterless constructor are skipped. A search that finds nothing ends
 * in InvalidOperationException. Each call loads and scans the directory again.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using SeltaNia.API;
using SeltaNia.DeviceFinder;
using SeltaNia.DeviceService.API;
using SeltaNia.Factory.API;

namespace SeltaNia.Factory
{
    public static class ServiceFactory
    {
        /// <summary>
        /// The factory is chosen by CanCreate(finderResult) and then given the same finderResult in
        /// Create, so the test and the build see the same input.
        /// </summary>
        public static IServiceInterface Create(FinderResult finderResult)
        {
            if (finderResult == null)
            {
                throw new ArgumentNullException(nameof(finderResult));
            }

            IServiceFactory factory = null;
            var directory = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            foreach (var file in directory.GetFiles("*.dll"))
            {
                // Ends the DLL loop once the inner break has chosen a factory.
                if (factory != null)
                {
                    break;
                }

                try
                {
                    // LoadFile loads each DLL into the process and it stays loaded; a DLL whose
                    // types cannot be loaded (ReflectionTypeLoadException) is skipped below.
                    var assemblies = Assembly.LoadFile(file.FullName)
                            .GetTypes()
                            .Where(x => typeof(IServiceFactory).IsAssignableFrom(x))
                        ;
                    // Each item is a Type that is, or implements, IServiceFactory; the interface
                    // itself is among them and is dropped by the next check.
                    if (assemblies.Any())
                    {
                        foreach (var assembly in assemblies)
                        {
                            // Abstract classes are skipped too, as CreateInstance cannot build them.
                            if (!assembly.IsInterface && !assembly.IsAbstract)
                            {
                                IServiceFactory candidate;
                                try
                                {
                                    // Exceptions other than MissingMethodException, thrown by a
                                    // constructor or by CanCreate, are not caught and leave this
                                    // method.
                                    candidate = Activator.CreateInstance(assembly) as IServiceFactory;
                                }
                                catch (MissingMethodException)
                                {
                                    continue;
                                }

                                if (candidate != null && candidate.CanCreate(finderResult))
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

            return factory.Create(finderResult);
        }

        /// <summary>
        /// Same selection as the FinderResult overload, but candidates are tested with
        /// CanCreate(serviceUri) and the chosen one builds the client from the Uri.
        /// </summary>
        public static IServiceInterface Create(Uri serviceUri)
        {
            if (serviceUri == null)
            {
                throw new ArgumentNullException(nameof(serviceUri));
            }

            IServiceFactory factory = null;
            var directory = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            foreach (var file in directory.GetFiles("*.dll"))
            {
                if (factory != null)
                {
                    break;
                }

                try
                {
                    var assemblies = Assembly.LoadFile(file.FullName)
                            .GetTypes()
                            .Where(x => typeof(IServiceFactory).IsAssignableFrom(x))
                        ;
                    if (assemblies.Any())
                    {
                        foreach (var assembly in assemblies)
                        {
                            if (!assembly.IsInterface && !assembly.IsAbstract)
                            {
                                IServiceFactory candidate;
                                try
                                {
                                    candidate = Activator.CreateInstance(assembly) as IServiceFactory;
                                }
                                catch (MissingMethodException)
                                {
                                    continue;
                                }

                                if (candidate != null && candidate.CanCreate(serviceUri))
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

            return factory.Create(serviceUri);
        }

        /// <summary>
        /// Needs no scan: only a device that implements IIServiceFactory can supply a client,
        /// through its own GetServiceClient, and any other ISiLADevice gets an ArgumentException.
        /// </summary>
        public static IServiceInterface Create(ISiLADevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            var value = device as IIServiceFactory;
            if (value != null)
            {
                return value.GetServiceClient();
            }

            throw new ArgumentException("Could not get ServiceInterface.");
        }
    }
}
