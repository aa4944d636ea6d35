using System.CodeDom.Compiler;
using NationalInstruments.Skyline.MessageBus;
using NationalInstruments.Skyline.SkylineUtilities.WebServices;
using Newtonsoft.Json;
namespace NationalInstruments.Skyline.TDMReader.Http.V1
{
    /// <summary>
    /// Handles HTTP requests for TDMReader web endpoints.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("niwsamqp-openapi-generator", "2.1.4")]
    internal class TDMReaderHttpHandler : HttpHandler<ITDMReaderWebService>
    {

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="messageService">Message service used to create message subscribers.</param>
        /// <param name="workSubscriber">Message subscriber for work messages.</param>
        /// <param name="instanceSubscriber">Message subscriber for instance messages for this instance of this component.</param>
        /// <param name="target">The target TDMReaderWebService instance to forward requests to.</param>
        public TDMReaderHttpHandler(MessageService messageService, MessageSubscriber workSubscriber, MessageSubscriber instanceSubscriber, ITDMReaderWebService target) : base (messageService, workSubscriber, instanceSubscriber, target)
        {
        }
 
    }
}
