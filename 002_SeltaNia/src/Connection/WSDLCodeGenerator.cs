using System;
using System.Net;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ServiceModel.Description;
using System.Xml.Serialization;
using System.Web.Services.Description;
using Microsoft.CSharp;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.Linq;
using System.Text;

namespace SeltaNia.Connection
{
    /// <summary>
    /// This class generates proxy code and assemblies from wsdl
    /// </summary>
    internal class WSDLCodeGenerator
    {
        /// <summary>
        /// Create an assembly from wsdl file using the WsdlImporter and ContractDescription classes.
        /// </summary>
        /// <param name="wsdlUri">Uri of the wsdl (file or web address)</param>
        /// <param name="cache">Use and write the cached wsdl and assembly in the temp folder</param>
        /// <param name="contract">Imported contract</param>
        /// <param name="endPoint">Imported endpoint</param>
        /// <param name="binding">Binding of the endpoint</param>
        /// <param name="wsdlDocu">Documentation of the wsdl</param>
        public static Assembly GetServiceAssembly(Uri wsdlUri, bool cache, out ContractDescription contract, out ServiceEndpoint endPoint,
            out System.ServiceModel.Channels.Binding binding, out string wsdlDocu)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            WsdlImporter importer;

            MetadataSet metaData;
            System.Web.Services.Description.Port wsdlPort;

            // Host, port and path name the cache, so each service on a host keeps its own files.
            string cacheName = Uri.EscapeDataString(wsdlUri.Authority + wsdlUri.PathAndQuery);
            string wsdlPath = Path.Combine(Path.GetTempPath(), cacheName + ".wsdl");
            string assemblyPath = Path.Combine(Path.GetTempPath(), cacheName + ".dll");
            if (!cache)
            {
                try { File.Delete(wsdlPath); } catch (Exception) { }
                try { File.Delete(assemblyPath); } catch (Exception) { }
            }

            List<IWsdlImportExtension> importExtensions;
            if (cache && File.Exists(wsdlPath))   //use cached WSDL
            {
                metaData = GetMetadataSet(wsdlPath);
                CheckMetadataSet(metaData, out wsdlDocu, out wsdlPort);
                importer = new WsdlImporter(metaData);
            }
            else if (wsdlUri.IsFile)   //use WSDL file
            {
                metaData = GetMetadataSet(wsdlUri.LocalPath);
                CheckMetadataSet(metaData, out wsdlDocu, out wsdlPort);
                importer = new WsdlImporter(metaData); ;
            }
            else    //download WSDL
            {
                MetadataExchangeClient mexClient = new MetadataExchangeClient(new BasicHttpBinding() { MaxReceivedMessageSize = 131072 });
                mexClient.ResolveMetadataReferences = true;
                try
                {
                    if ( Type.GetType("Mono.Runtime") == null )
                    {
                        metaData = mexClient.GetMetadata(wsdlUri, MetadataExchangeClientMode.HttpGet);
                    }
                    else
                    {
                        using (WebClient client = new WebClient())
                        {
                            // Why do we not use  HttpGet? see http://sila-standard.org/forum/viewtopic.php?f=12&t=14
                            Stream wsdl = new MemoryStream(client.DownloadData(wsdlUri.ToString()));
                            metaData = GetMetadata(wsdl);
                            wsdl.Dispose();
                        }
                    }

                    var wsdlNamespace = metaData.MetadataSections[0].Identifier;
                    if ( !(new string[] { "http://sila.coop", "http://coop.sila", "http://sila-standard.org" }).Any( x => string.Equals(x, wsdlNamespace, StringComparison.InvariantCultureIgnoreCase) ) )
                        throw new NotSupportedException("NS not supported.");
                }
                catch (Exception)
                {
                    //Not working with standalone executable. Maybe trust issues.
                    throw;
                }
                CheckMetadataSet(metaData, out wsdlDocu, out wsdlPort);
                importer = new WsdlImporter(metaData);
                importer.WsdlDocuments[0].Write(wsdlPath);
            }

            //modifiy default import behaviour
            var defaultExtensions = importer.WsdlImportExtensions;
            importExtensions = new List<IWsdlImportExtension>();
            foreach (IWsdlImportExtension ext in defaultExtensions)
            {
                importExtensions.Add(ext);
            }
            importExtensions.Add(new WsdlDocumentationImporter());
            var policyExtensions = importer.PolicyImportExtensions;
            importer = new WsdlImporter(metaData, policyExtensions, importExtensions);

            //import contract and create assembly
            endPoint = importer.ImportEndpoint(wsdlPort);
            contract = endPoint.Contract;
            binding = endPoint.Binding;

            if (cache && File.Exists(assemblyPath))      //use cached assembly
                return Assembly.LoadFile(assemblyPath);

            ServiceContractGenerator scg = new ServiceContractGenerator();
            scg.GenerateServiceContractType(contract);

            if (scg.Errors.Count != 0)
                throw new Exception("There were errors during service contract generation.");

            Assembly ret;
            if ( Type.GetType("Mono.Runtime") == null )
            {
                using (CodeDomProvider provider = CodeDomProvider.CreateProvider("C#"))
                {
                    var compilerParameters = new CompilerParameters();
                    if (cache)
                    {
                        compilerParameters.GenerateInMemory = false;
                        compilerParameters.OutputAssembly = assemblyPath;
                    }
                    else
                    {
                        compilerParameters.GenerateInMemory = true;
                    }
                    compilerParameters.GenerateExecutable = false;
                    ret = provider.CompileAssemblyFromDom(compilerParameters, scg.TargetCompileUnit).CompiledAssembly;
                }
            }
            else
            {
                string sourceCode = GenerateCSharpCode(scg.TargetCompileUnit);
                // Mono's importer gives the soapAction to ReplyAction and sends Action "*".
                sourceCode = System.Text.RegularExpressions.Regex.Replace(sourceCode, "Action=\"\\*\", ReplyAction=\"([^\"]*)\"", "Action=\"$1\", ReplyAction=\"*\"");
                FixMonoGeneratedCode(ref sourceCode);
                // The fix names the contract SelnovikSiLAServiceProvider; SelnovikSCILA takes its own.
                return CompileCSharpCode(sourceCode.Replace("SelnovikSiLAServiceProvider", contract.Name))
                    ?? throw new Exception("There were errors during service contract compilation.");
            }
            return ret;
        }

        /// <summary>
        /// An ugly, hacky, inconvenient & unsafe bugfix for a Mono-bug. 
        /// But it helps. Source: experiments with MonoDevelop@Win & supplied wsdl-file.
        /// </summary>
        /// <seealso cref="https://stackoverflow.com/a/344551"/>
        /// <param name="sourceCode"></param>
        /// <returns></returns>
        private static bool FixMonoGeneratedCode(ref string sourceCode)
        {
            // 1. Mono bug sections in mono-generated source defining the interface.
            //    GetDeviceIdentification
            string rmvThis = "sila.coop.SiLAReturnValue GetDeviceIdentification(int requestId, string lockId);";
            string setThis = "sila.coop.GetDeviceIdentificationResponse GetDeviceIdentification(sila.coop.GetDeviceIdentificationRequest request);";
            int found = sourceCode.IndexOf(rmvThis, 0);
            if (found == -1)
                return false;
            sourceCode = sourceCode.Remove(found, rmvThis.Length).Insert(found, setThis);

            //    GetStatus section
            rmvThis = "sila.coop.SiLAReturnValue GetStatus(int requestId);";
            setThis = "sila.coop.GetStatusResponse GetStatus(sila.coop.GetStatusRequest request);";
            found = sourceCode.IndexOf(rmvThis, found);
            if (found == -1)
                return false;
            sourceCode = sourceCode.Remove(found, rmvThis.Length).Insert(found, setThis);

            // 2. Following code is buggy too.
            rmvThis = "public sila.coop.SiLAReturnValue GetDeviceIdentification(int requestId, string lockId) {\n        return base.Channel.GetDeviceIdentification(requestId, lockId);\n    }";
            setThis = "sila.coop.GetDeviceIdentificationResponse SelnovikSiLAServiceProvider.GetDeviceIdentification(sila.coop.GetDeviceIdentificationRequest request) {\n        return base.Channel.GetDeviceIdentification(request);\n    }\n    \n    public sila.coop.SiLAReturnValue GetDeviceIdentification(int requestId, string lockId, out sila.coop.SiLA_DeviceIdentification deviceDescription) {\n        sila.coop.GetDeviceIdentificationRequest inValue = new sila.coop.GetDeviceIdentificationRequest();\n        inValue.Body = new sila.coop.GetDeviceIdentificationRequestBody();\n        inValue.Body.requestId = requestId;\n        inValue.Body.lockId = lockId;\n        sila.coop.GetDeviceIdentificationResponse retVal = ((SelnovikSiLAServiceProvider)(this)).GetDeviceIdentification(inValue);\n       deviceDescription = retVal.Body.deviceDescription;\n        return retVal.Body.GetDeviceIdentificationResult;\n    }";
            found = sourceCode.IndexOf(rmvThis, found);
            if (found == -1)
                return false;
            sourceCode = sourceCode.Remove(found, rmvThis.Length).Insert(found, setThis);

            rmvThis = "public sila.coop.SiLAReturnValue GetStatus(int requestId) {\n        return base.Channel.GetStatus(requestId);\n    }";
            setThis = "sila.coop.GetStatusResponse SelnovikSiLAServiceProvider.GetStatus(sila.coop.GetStatusRequest request) {\n        return base.Channel.GetStatus(request);\n    }\n    \n    public sila.coop.SiLAReturnValue GetStatus(int requestId, out string deviceId, out sila.coop.State state, out sila.coop.CommandDescription[] subStates, out bool locked, out string PMSId, out System.DateTime currentTime) {\n        sila.coop.GetStatusRequest inValue = new sila.coop.GetStatusRequest();\n        inValue.Body = new sila.coop.GetStatusRequestBody();\n        inValue.Body.requestId = requestId;\n        sila.coop.GetStatusResponse retVal = ((SelnovikSiLAServiceProvider)(this)).GetStatus(inValue);\n        deviceId = retVal.Body.deviceId;\n        state = retVal.Body.state;\n        subStates = retVal.Body.subStates;\n        locked = retVal.Body.locked;\n        PMSId = retVal.Body.PMSId;\n        currentTime = retVal.Body.currentTime;\n        return retVal.Body.GetStatusResult;\n    }";
            found = sourceCode.IndexOf(rmvThis, found);
            if (found == -1)
                return false;
            sourceCode = sourceCode.Remove(found, rmvThis.Length).Insert(found, setThis);

            rmvThis = "[System.Diagnostics.DebuggerStepThroughAttribute()]\n    [System.CodeDom.Compiler.GeneratedCodeAttribute(\"System.Runtime.Serialization\", \"4.0.0.0\")]\n    [System.Runtime.Serialization.DataContractAttribute(Name=\"GetDeviceIdentification\", Namespace=\"http://sila.coop\")]\n    public partial class GetDeviceIdentification : object, System.Runtime.Serialization.IExtensibleDataObject {\n        \n        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;\n        \n        private int requestIdField;\n        \n        private string lockIdField;\n        \n        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {\n            get {\n                return this.extensionDataField;\n            }\n            set {\n                this.extensionDataField = value;\n            }\n        }\n        \n        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]\n        public int requestId {\n            get {\n                return this.requestIdField;\n            }\n            set {\n                this.requestIdField = value;\n            }\n        }\n        \n        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]\n        public string lockId {\n            get {\n                return this.lockIdField;\n            }\n            set {\n                this.lockIdField = value;\n            }\n        }\n    }\n    \n    [System.Diagnostics.DebuggerStepThroughAttribute()]\n    [System.CodeDom.Compiler.GeneratedCodeAttribute(\"System.Runtime.Serialization\", \"4.0.0.0\")]\n    [System.Runtime.Serialization.DataContractAttribute(Name=\"GetDeviceIdentificationResponse\", Namespace=\"http://sila.coop\")]\n    public partial class GetDeviceIdentificationResponse : object, System.Runtime.Serialization.IExtensibleDataObject {\n        \n        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;\n        \n        private sila.coop.SiLAReturnValue GetDeviceIdentificationResultField;\n        \n        private sila.coop.SiLA_DeviceIdentification deviceDescriptionField;\n        \n        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {\n            get {\n                return this.extensionDataField;\n            }\n            set {\n                this.extensionDataField = value;\n            }\n        }\n        \n        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]\n        public sila.coop.SiLAReturnValue GetDeviceIdentificationResult {\n            get {\n                return this.GetDeviceIdentificationResultField;\n            }\n            set {\n                this.GetDeviceIdentificationResultField = value;\n            }\n        }\n        \n        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]\n        public sila.coop.SiLA_DeviceIdentification deviceDescription {\n            get {\n                return this.deviceDescriptionField;\n            }\n            set {\n                this.deviceDescriptionField = value;\n            }\n        }\n    }";
            setThis = "[System.Diagnostics.DebuggerStepThroughAttribute()]\n    [System.CodeDom.Compiler.GeneratedCodeAttribute(\"System.ServiceModel\", \"4.0.0.0\")]\n    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]\n    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]\n    public partial class GetDeviceIdentificationRequest {\n        \n        [System.ServiceModel.MessageBodyMemberAttribute(Name=\"GetDeviceIdentification\", Namespace=\"http://sila.coop\", Order=0)]\n        public GetDeviceIdentificationRequestBody Body;\n        \n        public GetDeviceIdentificationRequest() {\n        }\n        \n        public GetDeviceIdentificationRequest(GetDeviceIdentificationRequestBody Body) {\n            this.Body = Body;\n        }\n    }\n\n    [System.Diagnostics.DebuggerStepThroughAttribute()]\n    [System.CodeDom.Compiler.GeneratedCodeAttribute(\"System.ServiceModel\", \"4.0.0.0\")]\n    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]\n    [System.Runtime.Serialization.DataContractAttribute(Namespace=\"http://sila.coop\")]\n    public partial class GetDeviceIdentificationRequestBody {\n        \n        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]\n        public int requestId;\n        \n        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]\n        public string lockId;\n        \n        public GetDeviceIdentificationRequestBody() {\n        }\n        \n        public GetDeviceIdentificationRequestBody(int requestId, string lockId) {\n            this.requestId = requestId;\n            this.lockId = lockId;\n        }\n    }\n\n    [System.Diagnostics.DebuggerStepThroughAttribute()]\n    [System.CodeDom.Compiler.GeneratedCodeAttribute(\"System.ServiceModel\", \"4.0.0.0\")]\n    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]\n    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]\n    public partial class GetDeviceIdentificationResponse {\n        \n        [System.ServiceModel.MessageBodyMemberAttribute(Name=\"GetDeviceIdentificationResponse\", Namespace=\"http://sila.coop\", Order=0)]\n        public GetDeviceIdentificationResponseBody Body;\n        \n        public GetDeviceIdentificationResponse() {\n        }\n        \n        public GetDeviceIdentificationResponse(GetDeviceIdentificationResponseBody Body) {\n            this.Body = Body;\n        }\n    }\n\n    [System.Diagnostics.DebuggerStepThroughAttribute()]\n    [System.CodeDom.Compiler.GeneratedCodeAttribute(\"System.ServiceModel\", \"4.0.0.0\")]\n    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]\n    [System.Runtime.Serialization.DataContractAttribute(Namespace=\"http://sila.coop\")]\n    public partial class GetDeviceIdentificationResponseBody {\n        \n        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]\n        public sila.coop.SiLAReturnValue GetDeviceIdentificationResult;\n        \n        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]\n        public sila.coop.SiLA_DeviceIdentification deviceDescription;\n        \n        public GetDeviceIdentificationResponseBody() {\n        }\n        \n        public GetDeviceIdentificationResponseBody(sila.coop.SiLAReturnValue GetDeviceIdentificationResult, sila.coop.SiLA_DeviceIdentification deviceDescription) {\n            this.GetDeviceIdentificationResult = GetDeviceIdentificationResult;\n            this.deviceDescription = deviceDescription;\n        }\n    }";
            found = sourceCode.IndexOf(rmvThis, found);
            if (found == -1)
                return false;
            sourceCode = sourceCode.Remove(found, rmvThis.Length).Insert(found, setThis);

            rmvThis = "[System.Diagnostics.DebuggerStepThroughAttribute()]\n    [System.CodeDom.Compiler.GeneratedCodeAttribute(\"System.Runtime.Serialization\", \"4.0.0.0\")]\n    [System.Runtime.Serialization.DataContractAttribute(Name=\"GetStatus\", Namespace=\"http://sila.coop\")]\n    public partial class GetStatus : object, System.Runtime.Serialization.IExtensibleDataObject {\n        \n        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;\n        \n        private int requestIdField;\n        \n        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {\n            get {\n                return this.extensionDataField;\n            }\n            set {\n                this.extensionDataField = value;\n            }\n        }\n        \n        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]\n        public int requestId {\n            get {\n                return this.requestIdField;\n            }\n            set {\n                this.requestIdField = value;\n            }\n        }\n    }\n    \n    [System.Diagnostics.DebuggerStepThroughAttribute()]\n    [System.CodeDom.Compiler.GeneratedCodeAttribute(\"System.Runtime.Serialization\", \"4.0.0.0\")]\n    [System.Runtime.Serialization.DataContractAttribute(Name=\"GetStatusResponse\", Namespace=\"http://sila.coop\")]\n    public partial class GetStatusResponse : object, System.Runtime.Serialization.IExtensibleDataObject {\n        \n        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;\n        \n        private sila.coop.SiLAReturnValue GetStatusResultField;\n        \n        private string deviceIdField;\n        \n        private sila.coop.State stateField;\n        \n        private sila.coop.CommandDescription[] subStatesField;\n        \n        private bool lockedField;\n        \n        private string PMSIdField;\n        \n        private System.DateTime currentTimeField;\n        \n        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {\n            get {\n                return this.extensionDataField;\n            }\n            set {\n                this.extensionDataField = value;\n            }\n        }\n        \n        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]\n        public sila.coop.SiLAReturnValue GetStatusResult {\n            get {\n                return this.GetStatusResultField;\n            }\n            set {\n                this.GetStatusResultField = value;\n            }\n        }\n        \n        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]\n        public string deviceId {\n            get {\n                return this.deviceIdField;\n            }\n            set {\n                this.deviceIdField = value;\n            }\n        }\n        \n        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]\n        public sila.coop.State state {\n            get {\n                return this.stateField;\n            }\n            set {\n                this.stateField = value;\n            }\n        }\n        \n        [System.Runtime.Serialization.DataMemberAttribute()]\n        public sila.coop.CommandDescription[] subStates {\n            get {\n                return this.subStatesField;\n            }\n            set {\n                this.subStatesField = value;\n            }\n        }\n        \n        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=4)]\n        public bool locked {\n            get {\n                return this.lockedField;\n            }\n            set {\n                this.lockedField = value;\n            }\n        }\n        \n        [System.Runtime.Serialization.DataMemberAttribute(Order=5)]\n        public string PMSId {\n            get {\n                return this.PMSIdField;\n            }\n            set {\n                this.PMSIdField = value;\n            }\n        }\n        \n        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=6)]\n        public System.DateTime currentTime {\n            get {\n                return this.currentTimeField;\n            }\n            set {\n                this.currentTimeField = value;\n            }\n        }\n    }";
            setThis = "[System.Diagnostics.DebuggerStepThroughAttribute()]\n    [System.CodeDom.Compiler.GeneratedCodeAttribute(\"System.ServiceModel\", \"4.0.0.0\")]\n    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]\n    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]\n    public partial class GetStatusRequest {\n        \n        [System.ServiceModel.MessageBodyMemberAttribute(Name=\"GetStatus\", Namespace=\"http://sila.coop\", Order=0)]\n        public GetStatusRequestBody Body;\n        \n        public GetStatusRequest() {\n        }\n        \n        public GetStatusRequest(GetStatusRequestBody Body) {\n            this.Body = Body;\n        }\n    }\n\n    [System.Diagnostics.DebuggerStepThroughAttribute()]\n    [System.CodeDom.Compiler.GeneratedCodeAttribute(\"System.ServiceModel\", \"4.0.0.0\")]\n    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]\n    [System.Runtime.Serialization.DataContractAttribute(Namespace=\"http://sila.coop\")]\n    public partial class GetStatusRequestBody {\n        \n        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]\n        public int requestId;\n        \n        public GetStatusRequestBody() {\n        }\n        \n        public GetStatusRequestBody(int requestId) {\n            this.requestId = requestId;\n        }\n    }\n\n    [System.Diagnostics.DebuggerStepThroughAttribute()]\n    [System.CodeDom.Compiler.GeneratedCodeAttribute(\"System.ServiceModel\", \"4.0.0.0\")]\n    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]\n    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]\n    public partial class GetStatusResponse {\n        \n        [System.ServiceModel.MessageBodyMemberAttribute(Name=\"GetStatusResponse\", Namespace=\"http://sila.coop\", Order=0)]\n        public GetStatusResponseBody Body;\n        \n        public GetStatusResponse() {\n        }\n        \n        public GetStatusResponse(GetStatusResponseBody Body) {\n            this.Body = Body;\n        }\n    }\n\n    [System.Diagnostics.DebuggerStepThroughAttribute()]\n    [System.CodeDom.Compiler.GeneratedCodeAttribute(\"System.ServiceModel\", \"4.0.0.0\")]\n    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]\n    [System.Runtime.Serialization.DataContractAttribute(Namespace=\"http://sila.coop\")]\n    public partial class GetStatusResponseBody {\n        \n        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]\n        public sila.coop.SiLAReturnValue GetStatusResult;\n        \n        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]\n        public string deviceId;\n        \n        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]\n        public sila.coop.State state;\n        \n        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]\n        public sila.coop.CommandDescription[] subStates;\n        \n        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]\n        public bool locked;\n        \n        [System.Runtime.Serialization.DataMemberAttribute(Order=5)]\n        public string PMSId;\n        \n        [System.Runtime.Serialization.DataMemberAttribute(Order=6)]\n        public System.DateTime currentTime;\n        \n        public GetStatusResponseBody() {\n        }\n        \n        public GetStatusResponseBody(sila.coop.SiLAReturnValue GetStatusResult, string deviceId, sila.coop.State state, sila.coop.CommandDescription[] subStates, bool locked, string PMSId, System.DateTime currentTime) {\n            this.GetStatusResult = GetStatusResult;\n            this.deviceId = deviceId;\n            this.state = state;\n            this.subStates = subStates;\n            this.locked = locked;\n            this.PMSId = PMSId;\n            this.currentTime = currentTime;\n        }\n    }";
            found = sourceCode.IndexOf(rmvThis, found);
            if (found == -1)
                return false;
            sourceCode = sourceCode.Remove(found, rmvThis.Length).Insert(found, setThis);
            return true;
        }

        /// <summary>
        /// Generate C# code from CodeDom
        /// </summary>
        /// <param name="compileunit"></param>
        /// <returns></returns>
        public static string GenerateCSharpCode(CodeCompileUnit compileunit)
        {
            CSharpCodeProvider provider = new CSharpCodeProvider();

            StringBuilder sb = new StringBuilder();
            using (StringWriter sw = new StringWriter(sb))
            {
                IndentedTextWriter tw = new IndentedTextWriter(sw, "    ");

                provider.GenerateCodeFromCompileUnit(compileunit, tw, new CodeGeneratorOptions());

                tw.Dispose();
            }

            return sb.ToString();
        }

        /// <summary>
        /// Compile C# source code from file
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="outputFile"></param>
        /// <returns></returns>
        public static bool CompileCSharpCode(string sourceFile, string outputFile)
        {
            CSharpCodeProvider provider = new CSharpCodeProvider();
            CompilerParameters param = new CompilerParameters();

            param.GenerateExecutable = false;
            param.OutputAssembly = outputFile;
            param.GenerateInMemory = false;

            CompilerResults results = provider.CompileAssemblyFromFile(param, new string[] { sourceFile });
            if (results.Errors.Count > 0)
            {
                Console.WriteLine("Errors building {0} into {1}",
                    sourceFile, results.PathToAssembly);
                foreach (CompilerError err in results.Errors)
                {
                    Console.WriteLine("  {0}", err.ToString());
                    Console.WriteLine();
                }
            }
            else
            {
                Console.WriteLine("Source {0} built into {1} successfully.",
                    sourceFile, results.PathToAssembly);
            }

            if (results.Errors.Count > 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Compile C# source code from string
        /// </summary>
        /// <param name="sourceCode"></param>
        /// <returns></returns>
        public static Assembly CompileCSharpCode(string sourceCode)
        {
            CSharpCodeProvider provider = new CSharpCodeProvider();
            CompilerParameters param = new CompilerParameters();

            param.GenerateExecutable = false;
            param.GenerateInMemory = true;
            param.ReferencedAssemblies.Add("System.dll");
            param.ReferencedAssemblies.Add("System.ServiceModel.dll");
            param.ReferencedAssemblies.Add("System.Runtime.Serialization.dll");

            CompilerResults results = provider.CompileAssemblyFromSource(param, new string[] { sourceCode });
            if (results.Errors.Count > 0)
            {
                Console.WriteLine("Errors building source:");
                foreach (CompilerError err in results.Errors)
                {
                    Console.WriteLine("  {0}", err.ToString());
                    Console.WriteLine();
                }
                return null;
            }
            return results.CompiledAssembly;
        }

        /// <summary>
        /// Create a proxy using the old SeviceDescriptionImporter class
        /// </summary>
        /// <param name="wsdl"></param>
        /// <param name="path"></param>
        private static void GenerateLegacyProxy(Uri wsdl, string path)
        {
            MemoryStream wsdlStream;
            using (WebClient client = new WebClient())
            {
                wsdlStream = new MemoryStream(client.DownloadData(wsdl));
            }
            System.Web.Services.Description.ServiceDescription wsdlInterface = System.Web.Services.Description.ServiceDescription.Read(wsdlStream);
            wsdlStream.Dispose();

            //Creating and configuring importer
            ServiceDescriptionImporter imp = new ServiceDescriptionImporter();
            imp.AddServiceDescription(wsdlInterface, null, null);
            Console.WriteLine("Importing {0} service descriptions with {1} associated schemas.", imp.ServiceDescriptions.Count, imp.Schemas.Count);
            imp.Style = ServiceDescriptionImportStyle.Client;
            imp.CodeGenerationOptions = CodeGenerationOptions.GenerateProperties;

            //Generating CodeDom
            CodeNamespace codeNameSpace = new CodeNamespace();
            CodeCompileUnit codeUnit = new CodeCompileUnit();
            codeUnit.Namespaces.Add(codeNameSpace);
            ServiceDescriptionImportWarnings wsdlImportWarnings = imp.Import(codeNameSpace, codeUnit);

            if (wsdlImportWarnings == 0)
            {
                //Compiling CodeDom and generating proxy
                CodeDomProvider codeProvider = CodeDomProvider.CreateProvider("CSharp");
                codeProvider.GenerateCodeFromCompileUnit(codeUnit, Console.Out, new CodeGeneratorOptions());
                using (StreamWriter sw = new StreamWriter(path, false))
                {
                    IndentedTextWriter tw = new IndentedTextWriter(sw, "    ");
                    codeProvider.GenerateCodeFromCompileUnit(codeUnit, tw, new CodeGeneratorOptions());
                    tw.Close();
                }
            }
            else
            {
                Console.WriteLine(wsdlImportWarnings.ToString());
            }
        }

        private static MetadataSet GetMetadata(Stream wsdl)
        {
            System.Web.Services.Description.ServiceDescription sd =
                System.Web.Services.Description.ServiceDescription.Read(wsdl);
            return new MetadataSet(new MetadataSection[] { MetadataSection.CreateFromServiceDescription(sd)});
        }
        
        private static void CheckMetadataSet(MetadataSet metaData, out string wsdlDocu, out System.Web.Services.Description.Port wsdlPort)
        {
            try
            {
                System.Web.Services.Description.ServiceDescription sd = metaData.MetadataSections[0].Metadata as System.Web.Services.Description.ServiceDescription;
                if (sd == null)
                    throw new NotSupportedException("Not supported.");
                string serviceName = sd.Name;               
                wsdlDocu = sd.Documentation;
                if (sd.PortTypes[0] == null)
                    throw new NotSupportedException("Not supported.");
                if (sd.Bindings[0] == null)
                    throw new NotSupportedException("Not supported.");
                wsdlPort = sd.Services[serviceName].Ports[0];
                if (wsdlPort == null)
                    throw new NotSupportedException("Not supported.");
            }
            catch (Exception)
            {
                throw new NotSupportedException("Not supported.");
            }
        }
        
        private static MetadataSet GetMetadataSet(string wsdlFilePath)
        {
            if (wsdlFilePath == null)
                throw new ArgumentNullException("wsdlFilePath");

            using (TextReader treader = File.OpenText(wsdlFilePath))
            {
                System.Web.Services.Description.ServiceDescription sdService = System.Web.Services.Description.ServiceDescription.Read(treader);
                return new MetadataSet(new MetadataSection[] { MetadataSection.CreateFromServiceDescription(sdService) });
            }
        }

        private static CodeCompileUnit BuildHelloWorldGraph()
        {
            // Create a CodeCompileUnit to contain the program graph
            CodeCompileUnit compileUnit = new CodeCompileUnit();

            // Declare a new namespace called Samples.
            CodeNamespace samples = new CodeNamespace("Samples");

            // Add the new namespace to the compile unit.
            compileUnit.Namespaces.Add(samples);

            // Add the new namespace import for the System namespace. 
            samples.Imports.Add(new CodeNamespaceImport("System"));

            // Declare a new type called Class1.
            CodeTypeDeclaration class1 = new CodeTypeDeclaration("Class1");

            // Add the new type to the namespace type collection.
            samples.Types.Add(class1);

            // Declare the entry point method.
            CodeEntryPointMethod start = new CodeEntryPointMethod();

            // Build a Console.WriteLine expression.
            CodeTypeReferenceExpression csSystemConsoleType = new CodeTypeReferenceExpression("System.Console");

            CodeMethodInvokeExpression cs1 =
                new CodeMethodInvokeExpression(
                    csSystemConsoleType, "WriteLine",
                    new CodePrimitiveExpression("Hello World!"));

            // Add the WriteLine call to the statement collection.
            start.Statements.Add(cs1);

            // Build another Console.WriteLine expression.
            CodeMethodInvokeExpression cs2 =
                new CodeMethodInvokeExpression(
                    csSystemConsoleType, "WriteLine",
                    new CodePrimitiveExpression("Press the Enter key to continue."));

            // Add the WriteLine call to the statement collection.
            start.Statements.Add(cs2);

            // Build a call to System.Console.ReadLine.
            CodeMethodInvokeExpression csReadLine =
                new CodeMethodInvokeExpression(
                    csSystemConsoleType, "ReadLine");

            // Add the ReadLine statement.
            start.Statements.Add(csReadLine);

            // Add the code entry point method to
            // the Members collection of the type.
            class1.Members.Add(start);

            return compileUnit;
        }
    }
}
