/**
 *  PVM Execution Engine.
 * 
 * The PVM is the core game engine driving ADVG play.
 */

using System.Security.Cryptography;

using UnityEngine;

using pvm;
namespace pvm {
  public interface PVMExternalFunction {
    /** Executes an external function. */
    void executeExternalFunction(Pvm vm, int id);
  }
}
