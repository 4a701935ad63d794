/*
 * Exception for failed web-service calls that carries an error code and a second message alongside
 * the base message.
 */
using SyveTro.Models;
using System;

namespace SyveTro {
  public class WebServiceException : Exception {
    //Exception Info
    public ApiExceptionErrorCode Code { get; }
    public string InnerMessage { get; }

    public WebServiceException(string strMessage, ApiExceptionErrorCode aeecCode) : base(strMessage) {

      //Record Exception Info
      this.Code = aeecCode;
      // Without a separate inner message, InnerMessage repeats the main message.
      this.InnerMessage = strMessage;
      return;
    }

    public WebServiceException(string strMessage, string strInnerMessage, ApiExceptionErrorCode aeecCode) : base(strMessage) {

      //Record Exception Info
      this.Code = aeecCode;
      this.InnerMessage = strInnerMessage;
      return;
    }

  }
}
