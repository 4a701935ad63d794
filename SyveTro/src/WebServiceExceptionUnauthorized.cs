/*
 * Subtype of WebServiceException that adds nothing; both constructors pass their arguments
 * straight to the base, so only the type lets a catch block single it out.
 */
using SyveTro.Models;
using Newtonsoft.Json;

namespace SyveTro {
  public class WebServiceExceptionUnauthorized : WebServiceException {

    public WebServiceExceptionUnauthorized(string strMessage, string strInnerMessage, ApiExceptionErrorCode aeecCode) : base(strMessage, strInnerMessage, aeecCode) {

    }

    public WebServiceExceptionUnauthorized(string strMessage, ApiExceptionErrorCode aeecCode) : base(strMessage, aeecCode) {

    }

  }
}
