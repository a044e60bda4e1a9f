using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace SeltaNia.Connection
{
	/// <summary>
	/// WSDL import extension that keeps the wsdl:documentation of each operation: it adds itself,
	/// holding that text, to the behaviours of the imported operation.
	/// </summary>
	public class WsdlDocumentationImporter : IWsdlImportExtension, IOperationBehavior
	{
		/// <summary>
		/// The documentation of the operation this behaviour belongs to.
		/// </summary>
		public string Text { get; set; }

		void IWsdlImportExtension.BeforeImport(System.Web.Services.Description.ServiceDescriptionCollection wsdlDocuments, System.Xml.Schema.XmlSchemaSet xmlSchemas, System.Collections.Generic.ICollection<System.Xml.XmlElement> policy)
		{
		}

		void IWsdlImportExtension.ImportContract(WsdlImporter importer, WsdlContractConversionContext context)
		{
			foreach (OperationDescription operation in context.Contract.Operations)
			{
				var text = context.GetOperation(operation)?.Documentation;
				if (string.IsNullOrEmpty(text) == false && operation.Behaviors.Find<WsdlDocumentationImporter>() == null)
				{
					operation.Behaviors.Add(new WsdlDocumentationImporter { Text = text });
				}
			}
		}

		void IWsdlImportExtension.ImportEndpoint(WsdlImporter importer, WsdlEndpointConversionContext context)
		{
		}

		void IOperationBehavior.AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
		{
		}

		void IOperationBehavior.ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
		{
		}

		void IOperationBehavior.ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
		{
		}

		void IOperationBehavior.Validate(OperationDescription operationDescription)
		{
		}
	}
}
