/*
 * Runs scenario scripts on pvm virtual machines and carries out the functions they call.
 * LoadScriptData builds a VM for a named script and Process executes it, passing this object as
 * the handler. executeExternalFunction then pops each call's arguments from the VM stack, hands
 * the work to gameMainController, FlagManager or SoundManager, and pushes any result back. Calling
 * another script pushes the current ScriptData on a stack, and the caller is popped and executed
 * again when the callee's execute returns 2. Save and Load write and rebuild that stack together
 * with the current script.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Implements pvm.PVMExternalFunction so it can be passed to Pvm.execute as the handler for
/// external calls.
/// </summary>
public class ScriptController : MonoBehaviour, pvm.PVMExternalFunction
{
	/// <summary>
	/// API_ID
	/// </summary>
	private enum FUNCTION_ID
	{
		//メッセージウィンドウ制御
		API_MESSAGE,
		API_ADDMESSAGE,
		API_CLEARMESSAGE,
		API_STARTSHAKINGOFWINDOW,
		API_TERMINATESHAKINGOFWINDOW,
		API_SPRINGTEXT,

		//シーン名制御
		API_SETSCENENAME,

		//背景制御
		API_DRAWBG,
		API_DRAWBGWITHMASK,
		API_DRAWBGWITHLOOP,
		API_DRAWBGWITHSCROLL,
		API_FADEBG,
		API_FADEBGWITHMASK,
		API_STARTSHAKINGOFBG,
		API_TERMINATESHAKINGOFBG,

		//シーンのみ背景制御
		API_DRAWSCENE,
		API_DRAWSCENEWITHMASK,
		API_FADESCENE,
		API_FADESCENEWITHMASK,
		API_STARTSHAKINGOFSCENE,
		API_TERMINATESHAKINGOFSCENE,

		//スプライト制御
		API_DRAWSPRITE,
		API_MOVESPRITE,
		API_FADESPRITE,
		API_FADESPRITERANGE,
		API_STARTSHAKINGOFSPRITE,
		API_TERMINATESHAKINGOFSPRITE,
		API_SETDECALSPRITE,

		//アニメーション
		API_DRAWANIMATION,
		API_DELETEANIMATION,

		//エフェクト
		API_DRAWFILM,
		API_FADEFILM,
		API_BLACKOUT,
		API_WHITEOUT,
		API_ENLARGESCREEN,
		API_RESETSCREEN,

		//BGM再生
		API_PLAYBGM,
		API_STOPBGM,
		API_FADEOUTBGM,
		API_CHANGEVOLUMEOFBGM,

		//効果音
		API_PLAYSE,
		API_STOPSE,
		API_FADEOUTSE,
		API_WAITTOFINISHSEPLAYING,

		//ムービー再生
		API_PLAYMOVIE,

		//セレクト
		API_SELECT,
		API_SETSELECTITEM,
		API_CLEARSELECTITEM,

		//データ系
		API_STOREVALUETOLOCALWORK,
		API_LOADVALUEFROMLOCALWORK,
		API_STOREVALUETOGLOBALWORK,
		API_LOADVALUEFROMGLOBALWORK,
		API_SETLOCALFLAG,
		API_GETLOCALFLAG,
		API_SETGLOBALFLAG,
		API_GETGLOBALFLAG,

		//ジャンプ系
		API_CALLSCRIPT,

		//ウェイト系
		API_WAIT,
		API_WAITFORINPUT,
		API_END
	}

	/// <summary>
	/// Receives nearly every display, wait, input, BGM and selection call; nothing here assigns it,
	/// so it must be set before any script runs.
	/// </summary>
	public GameMainContoller gameMainController;

	/// <summary>
	/// 現在のスクリプトデータ
	/// </summary>
    private ScriptData currentScriptData;
    /// <summary>
    /// Execution state of one script: the VM running its program, the script name passed along with
    /// messages, and the scene name set by API_SETSCENENAME.
    /// </summary>
    private class ScriptData
    {
        public pvm.Pvm virtualMachine = null;
        public string scriptName = string.Empty;
        public string sceneName = string.Empty;
    }

    /// <summary>
    /// スクリプトスタック
    /// </summary>
    private Stack<ScriptData> scriptDataStack;

    /// <summary>
    /// ジャンプを行ったかどうか
    /// </summary>
    private bool isJumping = false;

    private void Awake ()
	{
        // The call stack must exist before any script is loaded, because API_CALLSCRIPT and Load
        // both use it.
        scriptDataStack = new Stack<ScriptData>();
	}

    /// <summary>
    /// Replaces currentScriptData with a fresh ScriptData and a new VM loaded with the whole file
    /// returned by ResourceManager. The previous entry is not released or kept here, so a caller
    /// that still needs it must push it on scriptDataStack first, as API_CALLSCRIPT does. With
    /// doProcess false the VM is only prepared, which Load relies on before restoring saved VM
    /// state.
    /// </summary>
    public void LoadScriptData(string script, bool doProcess)
    {
        byte[] loadFile = ResourceManager.LoadScriptData(script);

        currentScriptData = new ScriptData();
        currentScriptData.scriptName = script;
        currentScriptData.virtualMachine = new pvm.Pvm (32768);
        currentScriptData.virtualMachine.loadProgram(loadFile, 0, loadFile.Length);

        if (doProcess)
        {
            // Passes on the flag stored by the last Process call.
            Process(isJumping);
        }
    }

    /// <summary>
    /// Executes the current VM and returns its result. A result of 2 is treated as the script
    /// ending: its VM is released and, if a caller is stacked, that caller becomes current and is
    /// executed again, recursively, so the value returned comes from the last VM executed. For
    /// example, A calls B and B returns 2, so A is popped and run; whatever A then returns is the
    /// result. With an empty stack, 2 is returned and currentScriptData still refers to the
    /// released VM.
    /// </summary>
    public int Process(bool jumping = false)
    {
        // Stored so that LoadScriptData can pass it on when API_CALLSCRIPT starts a nested script;
        // the recursive Process() call below resets it to false.
        isJumping = jumping;

        int ret = currentScriptData.virtualMachine.execute (this);
        if (ret == 2)
        {
            currentScriptData.virtualMachine.release();
            if (scriptDataStack.Count > 0)
            {
                currentScriptData = scriptDataStack.Pop();
                ret = Process();
            }
        }

        return ret;
    }

    /// <summary>
    /// Each case pops its arguments in reverse of the order the handler passes them on, so the
    /// script pushes them in call order. For API_MESSAGE, name is popped before text, so text is
    /// pushed first. String arguments arrive as indexes into the VM's constant strings. Many cases
    /// call vm.irq(4) after starting an effect, some only when a flag argument is nonzero, and
    /// cases that return a value push it back on the VM stack.
    /// </summary>
    public void executeExternalFunction (pvm.Pvm vm, int functionId)
	{
		// The VM's raw id is cast to FUNCTION_ID, whose members take implicit values from 0 in
		// declared order, so that order is the numbering compiled scripts use. Inserting, removing
		// or reordering a member shifts every later id. API_END has no case here, so it and any
		// unknown id do nothing.
		switch((FUNCTION_ID)functionId)
		{
			case FUNCTION_ID.API_MESSAGE:
			{
				int name = vm.pop ();
				string namestring = vm.getConstantString (name);
				int text = vm.pop ();
				string textstring = vm.getConstantString (text);		
				gameMainController.SetMessage (namestring, textstring, currentScriptData.scriptName, text);
				vm.irq (4);
			}
			break;

			case FUNCTION_ID.API_ADDMESSAGE:
			{
				int text = vm.pop ();
				string textstring = vm.getConstantString (text);
				gameMainController.AddMessage (textstring, currentScriptData.scriptName, text);
				vm.irq (4);
			}
			break;

			case FUNCTION_ID.API_CLEARMESSAGE:
			{
				gameMainController.ClearMessage ();
			}
			break;

			case FUNCTION_ID.API_STARTSHAKINGOFWINDOW:
			{
				int wait = vm.pop ();
				int span = vm.pop ();
				int ampv = vm.pop ();
				int ampy = vm.pop ();
				int ampx = vm.pop ();
				int id0 = vm.pop ();
				gameMainController.StartShakingOfWindow(id0, ampx, ampy, ampv, span);
				// Here wait is only a yes/no flag: nonzero raises the interrupt without calling
				// SetWait.
				if (wait != 0)
				{
					vm.irq (4);
				}
			}
			break;

			case FUNCTION_ID.API_TERMINATESHAKINGOFWINDOW:
			{
				int wait = vm.pop ();
				int id0 = vm.pop ();
				gameMainController.TerminateShakingOfWindow (id0);
				if (wait != 0)
				{
					gameMainController.SetWait (id0);
					vm.irq (4);
				}
			}
			break;

			case FUNCTION_ID.API_SPRINGTEXT:
			{
				int count = vm.pop ();
				int magnification = vm.pop ();
				gameMainController.SpringText (magnification, count);
				gameMainController.SetWait (count);
				vm.irq (4);
			}
			break;

			case FUNCTION_ID.API_SETSCENENAME:
			{
				int name = vm.pop ();
				string namestring = vm.getConstantString (name);
				// Stored only on the current script's data, so each stacked script keeps its own
				// scene name; GetCurrentSceneName reads it and Save writes it.
				currentScriptData.sceneName = namestring;

			}
			break;
			case FUNCTION_ID.API_DRAWBG:
			{
				int wait = vm.pop ();
				int file = vm.pop ();
				string filestring = vm.getConstantString (file);
				gameMainController.DrawBG (filestring, wait);
				gameMainController.SetWait (wait);
				vm.irq (4);
			}
			break;

			case FUNCTION_ID.API_DRAWBGWITHMASK:
			{
				int wait = vm.pop ();
				int vague = vm.pop ();
				int mask = vm.pop ();
				string maskstring = vm.getConstantString (mask);
				int file = vm.pop ();
				string filestring = vm.getConstantString (file);
				gameMainController.DrawBGWithMask (filestring, maskstring, vague, wait);
				gameMainController.SetWait (wait);
				vm.irq (4);
			}
			break;

			case FUNCTION_ID.API_DRAWBGWITHLOOP:
			{
				int wait = vm.pop ();
				int y = vm.pop ();
				int x = vm.pop ();
				int file = vm.pop ();
				string filestring = vm.getConstantString (file);
				gameMainController.DrawBGWithLoop (filestring, x, y, wait);
				gameMainController.SetWait (wait);
				vm.irq (4);
			}
			break;


			case FUNCTION_ID.API_DRAWBGWITHSCROLL:
			{
				int span = vm.pop ();
				int time = vm.pop ();
				int y = vm.pop ();
				int x = vm.pop ();
				int height = vm.pop ();
				int width = vm.pop ();
				int file = vm.pop ();
				string filestring = vm.getConstantString (file);
				gameMainController.DrawBGWithScroll (filestring, width, height, x, y, time, span);
				// The wait length is the time argument, not span.
				gameMainController.SetWait (time);
				vm.irq (4);
			}
			break;

			case FUNCTION_ID.API_FADEBG:
			{
				int wait = vm.pop ();
				gameMainController.FadeBG (wait);
				gameMainController.SetWait (wait);
				vm.irq (4);
			}
			break;

			case FUNCTION_ID.API_FADEBGWITHMASK:
			{
				int wait = vm.pop ();
				int vague = vm.pop ();
				int mask = vm.pop ();
				string maskstring = vm.getConstantString (mask);
				gameMainController.FadeBGWithMask (maskstring, vague, wait);
				gameMainController.SetWait (wait);
				vm.irq (4);
			}
			break;

			case FUNCTION_ID.API_STARTSHAKINGOFBG:
			{
				int wait = vm.pop ();
				int span = vm.pop ();
				int ampv = vm.pop ();
				int ampy = vm.pop ();
				int ampx = vm.pop ();
				int id0 = vm.pop ();
				gameMainController.StartShakingOfBG (id0, ampx, ampy, ampv, span);
				if (wait != 0)
				{
					vm.irq (4);
				}
			}
			break;

			case FUNCTION_ID.API_TERMINATESHAKINGOFBG:
			{
				int wait = vm.pop ();
				int id0 = vm.pop ();
				gameMainController.TerminateShakingOfBG (id0);
				if (wait != 0)
				{
					gameMainController.SetWait (id0);
					vm.irq (4);
				}
			}
			break;

			case FUNCTION_ID.API_DRAWSCENE:
			{
				int wait = vm.pop ();
				int file = vm.pop ();
				string filestring = vm.getConstantString (file);
				// Unlike API_DRAWBG, the scene variants never call SetWait and always raise the
				// interrupt.
				gameMainController.DrawScene (filestring, wait);
				vm.irq (4);
			}
			break;

			case FUNCTION_ID.API_DRAWSCENEWITHMASK:
			{
				int wait = vm.pop ();
				int vague = vm.pop ();
				int border = vm.pop ();
				int mask = vm.pop ();
				string maskstring = vm.getConstantString (mask);
				int file = vm.pop ();
				string filestring = vm.getConstantString (file);
				gameMainController.DrawSceneWithMask (filestring, maskstring, border, vague, wait);
				vm.irq (4);
			}
			break;

			case FUNCTION_ID.API_FADESCENE:
			{
				int wait = vm.pop ();
				gameMainController.FadeScene (wait);
				vm.irq (4);
			}
			break;

			case FUNCTION_ID.API_FADESCENEWITHMASK:
			{
				int wait = vm.pop ();
				int vague = vm.pop ();
				int border = vm.pop ();
				int mask = vm.pop ();
				string maskstring = vm.getConstantString (mask);
				gameMainController.FadeSceneWithMask (maskstring, border, vague, wait);
				vm.irq (4);
			}
			break;

			case FUNCTION_ID.API_STARTSHAKINGOFSCENE:
			{
				int wait = vm.pop ();
				int span = vm.pop ();
				int ampv = vm.pop ();
				int ampy = vm.pop ();
				int ampx = vm.pop ();
				int id0 = vm.pop ();
				gameMainController.StartShakingOfScene (id0, ampx, ampy, ampv, span);
				if (wait != 0)
				{
					vm.irq (4);
				}
			}
			break;

			case FUNCTION_ID.API_TERMINATESHAKINGOFSCENE:
			{
				int wait = vm.pop ();
				int id0 = vm.pop ();
				gameMainController.TerminateShakingOfScene (id0);
				if (wait != 0)
				{
					gameMainController.SetWait (id0);
					vm.irq (4);
				}
			}
			break;

		case FUNCTION_ID.API_DRAWSPRITE:
			{
				int priexe = vm.pop ();
				int wait = vm.pop ();
				int time = vm.pop ();
				int rota = vm.pop ();
				int cry = vm.pop ();
				int crx = vm.pop ();
				int sy = vm.pop ();
				int sx = vm.pop ();
				int y = vm.pop ();
				int x = vm.pop ();
				int file = vm.pop ();
				string filestring = vm.getConstantString (file);
				int id0 = vm.pop ();
				gameMainController.DrawSprite (id0, filestring, x, y, sx, sy, crx, cry, rota, time, wait);
				// priexe decides whether to wait: nonzero sets a wait of wait and raises the
				// interrupt, while zero skips both.
				if (priexe != 0)
				{
					gameMainController.SetWait (wait);
					vm.irq (4);
				}
			}
			break;

		case FUNCTION_ID.API_MOVESPRITE:
			{
				int priexe = vm.pop ();
				int time = vm.pop ();
				int rota = vm.pop ();
				int cry = vm.pop ();
				int crx = vm.pop ();
				int sy = vm.pop ();
				int sx = vm.pop ();
				int y = vm.pop ();
				int x = vm.pop ();
				int id0 = vm.pop ();
				gameMainController.MoveSprite (id0, x, y, sx, sy, crx, cry, rota, time);
				if (priexe != 0)
				{
					// A move waits for its own time argument.
					gameMainController.SetWait (time);
					vm.irq (4);
				}
			}
			break;

		case FUNCTION_ID.API_FADESPRITE:
			{
				int cont = vm.pop ();
				int wait = vm.pop ();
				int id0 = vm.pop ();
				gameMainController.FadeSprite (id0, wait);
				// cont plays the role of priexe: nonzero waits for the fade's wait length.
				if (cont != 0)
				{
					gameMainController.SetWait (wait);
					vm.irq (4);
				}
			}
			break;

			case FUNCTION_ID.API_FADESPRITERANGE:
			{
				int cont = vm.pop ();
				int wait = vm.pop ();
				int to = vm.pop ();
				int from = vm.pop ();
				gameMainController.FadeSpriteRange (from, to, wait);
				if (cont != 0)
				{
					gameMainController.SetWait (wait);
					vm.irq (4);
				}
			}
			break;

			case FUNCTION_ID.API_STARTSHAKINGOFSPRITE:
			{
				int priexe = vm.pop ();
				int freq = vm.pop ();
				int span = vm.pop ();
				int ampv = vm.pop ();
				int ampy = vm.pop ();
				int ampx = vm.pop ();
				int id0 = vm.pop ();
				gameMainController.StartShakingOfSprite (id0, ampx, ampy, ampv, span, freq);
				if (priexe != 0)
				{
					vm.irq (4);
				}
			}
			break;

			case FUNCTION_ID.API_TERMINATESHAKINGOFSPRITE:
			{
				int wait = vm.pop ();
				int freq = vm.pop ();
				int id0 = vm.pop ();
				gameMainController.TerminateShakingOfSprite (id0, freq);
				if (wait != 0)
				{
					gameMainController.SetWait (freq);
					vm.irq (4);
				}
			}
			break;

			case FUNCTION_ID.API_SETDECALSPRITE:
			{
				// The parameter file is on top of the stack, so it is popped before the resource
				// file even though it is passed second.
				int paramFile = vm.pop ();
				string paramFileStr = vm.getConstantString (paramFile);
				int resourceFile = vm.pop ();
				string resourceFileStr = vm.getConstantString (resourceFile);
				gameMainController.SetDecalSprite (resourceFileStr, paramFileStr);
			}
			break;

			case FUNCTION_ID.API_DRAWANIMATION:
			{
				int priexe = vm.pop ();
				int time = vm.pop ();
				int rota = vm.pop ();
				int cry = vm.pop ();
				int crx = vm.pop ();
				int sy = vm.pop ();
				int sx = vm.pop ();
				int typefile = vm.pop ();
				string typefilestring = vm.getConstantString (typefile);
				int loop = vm.pop ();
				// The rotation argument becomes a flag: any nonzero value is true.
				gameMainController.DrawAnimation (loop, typefilestring, sx, sy, crx, cry, rota != 0, time);
				if (priexe != 0)
				{
					gameMainController.SetWait (time);
					vm.irq (4);
				}
			}
			break;

			case FUNCTION_ID.API_DELETEANIMATION:
			{
				int id0 = vm.pop ();
				gameMainController.DeleteAnimation (id0);
			}
			break;

			case FUNCTION_ID.API_DRAWFILM:
			{
				int priexe = vm.pop ();
				int wait = vm.pop ();
				int id = vm.pop ();
				int vague = vm.pop ();
				int alpha = vm.pop ();
				int level = vm.pop ();
				gameMainController.DrawFilm (level, alpha, vague, id, wait);
				// The film and screen effects raise the interrupt when priexe is nonzero but never
				// call SetWait.
				if (priexe != 0)
				{
					vm.irq (4);
				}
			}
			break;

			case FUNCTION_ID.API_FADEFILM:
			{
				int priexe = vm.pop ();
				int wait = vm.pop ();
				gameMainController.FadeFilm (wait);
				if (priexe != 0)
				{
					vm.irq (4);
				}
			}
			break;

			case FUNCTION_ID.API_BLACKOUT:
			{
				int priexe = vm.pop ();
				int time = vm.pop ();
				gameMainController.Blackout (time);
				if (priexe != 0)
				{
					vm.irq (4);
				}
			}
			break;

			case FUNCTION_ID.API_WHITEOUT:
			{
				int priexe = vm.pop ();
				int time = vm.pop ();
				gameMainController.Whiteout (time);
				if (priexe != 0)
				{
					vm.irq (4);
				}
			}
			break;

			case FUNCTION_ID.API_ENLARGESCREEN:
			{
				int priexe = vm.pop ();
				int time = vm.pop ();
				int wait = vm.pop ();
				int height = vm.pop ();
				int width = vm.pop ();
				gameMainController.EnlargeScreen (width, height, wait, time);
				if (priexe != 0)
				{
					vm.irq (4);
				}
			}
			break;

			case FUNCTION_ID.API_RESETSCREEN:
			{
				int priexe = vm.pop ();
				int time = vm.pop ();
				gameMainController.ResetScreen (time);
				if (priexe != 0)
				{
					vm.irq (4);
				}
			}
			break;

			case FUNCTION_ID.API_STOREVALUETOLOCALWORK:
			{
				// value sits on top of the stack, above id.
				int value = vm.pop ();
				int id = vm.pop ();
			
				FlagManager.Instance.StoreValueToLocalWork (id, value);
			}
			break;

			case FUNCTION_ID.API_LOADVALUEFROMLOCALWORK:
			{
				int id = vm.pop ();

				// The call consumes the id and leaves one result on the stack for the script to
				// read.
				vm.push (FlagManager.Instance.LoadValueFromLocalWork (id));
			}
			break;

			case FUNCTION_ID.API_STOREVALUETOGLOBALWORK:
			{
				int value = vm.pop ();
				int id = vm.pop ();

				FlagManager.Instance.StoreValueToGlobalWork (id, value);
			}
			break;

			case FUNCTION_ID.API_LOADVALUEFROMGLOBALWORK:
			{
				int id = vm.pop ();
				vm.push (FlagManager.Instance.LoadValueFromGlobalWork (id));
			}
			break;

			case FUNCTION_ID.API_SETLOCALFLAG:
			{
				// Any nonzero value sets the flag, and zero clears it.
				bool flg = vm.pop () != 0;
				int id = vm.pop ();

				FlagManager.Instance.SetLocalFlag (id, flg);
			}
			break;

			case FUNCTION_ID.API_GETLOCALFLAG:
			{
				int id = vm.pop ();
				// Booleans go back to the script as 1 or 0.
				vm.push (FlagManager.Instance.GetLocalFlag (id) ? 1 : 0);
			}
			break;

			case FUNCTION_ID.API_SETGLOBALFLAG:
			{
				bool flg = vm.pop () != 0;
				int id = vm.pop ();

				FlagManager.Instance.SetGlobalFlag (id, flg);
			}
			break;

			case FUNCTION_ID.API_GETGLOBALFLAG:
			{
				int id = vm.pop ();
				vm.push (FlagManager.Instance.GetGlobalFlag (id) ? 1 : 0);
			}
			break;

			case FUNCTION_ID.API_CALLSCRIPT:
			{
				int pscript = vm.pop ();
				string script = vm.getConstantString (pscript);
                // The calling VM gets its interrupt first. The caller is then pushed, and
                // LoadScriptData runs the callee at once, inside this callback. When the callee's
                // execute returns 2, Process pops this caller and executes it again.
                vm.irq (4);
                scriptDataStack.Push(currentScriptData);
                LoadScriptData (script, true);            
			}
			break;

			case FUNCTION_ID.API_WAIT:
			{
				int freq = vm.pop ();
				// freq is the wait length here.
				gameMainController.SetWait (freq);
				vm.irq (4);
			}
			break;

			case FUNCTION_ID.API_WAITFORINPUT:
			{
				gameMainController.WaitForInput ();
				vm.irq (4);
			}
			break;

			case FUNCTION_ID.API_PLAYBGM:
			{
				int status = vm.pop ();
				int index = vm.pop ();
				int stream = vm.pop ();
				string path = vm.getConstantString (stream);
				// fading is deepest on the stack, so it is popped last though passed first.
				int fading = vm.pop ();
				gameMainController.PlayBGM (fading, path, index, status);
			}
			break;

			case FUNCTION_ID.API_STOPBGM:
			{
				int fading = vm.pop ();
				gameMainController.StopBGM (fading);
			}
			break;

			case FUNCTION_ID.API_FADEOUTBGM:
			{
				int cont = vm.pop ();
				int time = vm.pop ();
				int id0 = vm.pop ();
				gameMainController.FadeOutBGM (id0, time);
				if (cont != 0)
				{
					vm.irq (4);
				}
			}
			break;

			case FUNCTION_ID.API_CHANGEVOLUMEOFBGM:
			{
				int time = vm.pop ();
				int volume = vm.pop ();
				int id0 = vm.pop ();
				gameMainController.ChangeVolumeOfBGM (id0, volume, time);
			}
			break;

			case FUNCTION_ID.API_PLAYSE:
			{
				int loop = vm.pop ();
				int individual = vm.pop ();
				int stream = vm.pop ();				
				string path = vm.getConstantString (stream);
				
				int fading = vm.pop ();
				// Sound effects go straight to SoundManager; only waiting for one to finish goes
				// through gameMainController.
				SoundManager.Instance.PlaySE(fading, path, individual, loop);
			}
			break;

			case FUNCTION_ID.API_STOPSE:
			{
				int fading = vm.pop ();
				SoundManager.Instance.StopSE(fading);
			}
			break;

			case FUNCTION_ID.API_FADEOUTSE:
			{
				int time = vm.pop ();
				int id0 = vm.pop ();
				SoundManager.Instance.FadeOutSE(id0, time);
			}
			break;

			case FUNCTION_ID.API_WAITTOFINISHSEPLAYING:
			{
				int id0 = vm.pop ();
				gameMainController.WaitToFinishSEPlaying (id0);
				vm.irq (4);
			}
			break;

			case FUNCTION_ID.API_PLAYMOVIE:
			{
				// The top value is the skip flag, where any nonzero value means skippable. No
				// interrupt is raised for a movie.
				bool skippable = vm.pop () != 0;
				int pfile = vm.pop ();
				string file = vm.getConstantString (pfile);
                gameMainController.PlayMovie(file, skippable);
			}
			break;

			case FUNCTION_ID.API_SELECT:
			{
				// The interrupt is raised before the choices are shown. The chosen id reaches the
				// VM later through OnPressSelectItem.
				vm.irq (4);
				gameMainController.ShowSelect ();
			}
			break;

			case FUNCTION_ID.API_SETSELECTITEM:
			{
				int pitem = vm.pop ();			
				string item = vm.getConstantString (pitem);
				int selectIndex = gameMainController.SetSelectItem(item);
				// The index the controller gives the new item is this call's result on the VM
				// stack.
				vm.push(selectIndex);
			}
			break;

			case FUNCTION_ID.API_CLEARSELECTITEM:
			{
				gameMainController.ClearSelectItem ();
			}
			break;
		}
	}

	/// <summary>
	/// セレクトで選ばれたItemのIdを設定
	/// </summary>
	/// <param name="id">Identifier.</param>
	public void OnPressSelectItem(int id)
	{
		// Pushes onto whichever script is current, so it has to be called while the script that
		// issued API_SELECT is still current.
		currentScriptData.virtualMachine.push (id);
	}

    public string GetCurrentSceneName()
    {
        return currentScriptData.sceneName;
    }

    /// <summary>
    /// Writes the stack count, each stacked script from bottom to top, then the current script,
    /// each as script name, scene name and VM state. Stack ToArray lists items from the top down,
    /// so the loop runs backwards. With A at the bottom and B on top, s is [B, A] and A is written
    /// first.
    /// </summary>
    public void Save(BinaryWriter bw)
    {
        int count = scriptDataStack.Count;
        ScriptData[] s = scriptDataStack.ToArray();

        bw.Write(count);
        for (int i = count - 1; i >= 0; i--)
        {
            bw.Write(s[i].scriptName);
            bw.Write(s[i].sceneName);
            s[i].virtualMachine.Save(bw);
        }

        bw.Write(currentScriptData.scriptName);
        bw.Write(currentScriptData.sceneName);
        currentScriptData.virtualMachine.Save(bw);
    }

    /// <summary>
    /// Releases the existing VMs, then rebuilds entries in the order Save wrote them. Each saved
    /// caller is loaded without running, given its VM state and scene name, and pushed, so pushing
    /// A then B puts B back on top. The last entry becomes current. Nothing is executed here, and a
    /// later Process call resumes.
    /// </summary>
    public void Load(BinaryReader br)
    {
        foreach (ScriptData data in scriptDataStack)
        {
            data.virtualMachine.release();
        }
        scriptDataStack.Clear();
        // currentScriptData is null before any script has been loaded.
        if (currentScriptData != null)
        {
            currentScriptData.virtualMachine.release();
        }

        int count = br.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            string scriptName = br.ReadString();
            string sceneName = br.ReadString();
            // LoadScriptData has to come first: it creates the new ScriptData with an empty scene
            // name and loads the program, so the saved VM state and scene name are applied to that
            // object afterwards.
            LoadScriptData(scriptName, false);
            currentScriptData.virtualMachine.Load(br);
            currentScriptData.sceneName = sceneName;
            scriptDataStack.Push(currentScriptData);
        }

        string script = br.ReadString();
        string scene = br.ReadString();
        LoadScriptData(script, false);
        currentScriptData.virtualMachine.Load(br);
        currentScriptData.sceneName = scene;
    }
}
