/*
 * Runs IronPython script files against one shared scope. Create builds the engine, loads this
 * application's assembly so scripts can import its types, and makes the scope. Execute hands a
 * string to the script and reads the result back through a named variable.
 */
using Microsoft.Scripting.Hosting;

using IronPython.Hosting;

namespace ClipClop.User
{
	/// <summary>
	/// スクリプト実行
	/// </summary>
	public class ScriptManager
	{
		private ScriptEngine scriptEngine_;
		private ScriptScope scope_;

		public ScriptManager()
		{
		}

		public bool Valid
		{
			get
			{
				if (this.scriptEngine_ == null || this.scope_ == null) return false;
				return true;
			}
		}

		public void Create()
		{
			if (!this.Valid)
			{
				this.scriptEngine_ = Python.CreateEngine();

				// Pythonからこのアプリケーションのアセンブリをロードできるようにする
				System.Reflection.Assembly selfassembly = typeof(Program).Assembly;

				ScriptRuntime rt = this.scriptEngine_.Runtime;
				rt.LoadAssembly(System.Reflection.Assembly.LoadFile(selfassembly.Location));

				this.scope_ = this.scriptEngine_.CreateScope();
			}
		}

		public void Destory()
		{
			scope_ = null;
			scriptEngine_ = null;
		}

		/// <summary>
		/// Create must have run first, because both fields are used here without checks. The input
		/// is stored under variableName and the script runs in the shared scope. Whatever string
		/// the script leaves in that same variable is returned, and scope variables persist between
		/// calls.
		/// </summary>
		public string Execute(string filePath, string variableName, string input)
		{
			ScriptSource src = this.scriptEngine_.CreateScriptSourceFromFile(filePath);
			CompiledCode compiledCode = src.Compile();

			this.scope_.SetVariable(variableName, input);
			compiledCode.Execute(this.scope_);

			string output = this.scope_.GetVariable<string>(variableName);

			return output;
		}
	}
}
