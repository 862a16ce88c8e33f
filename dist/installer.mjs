// Setup.exe's helper: checks the chosen Blender, then registers the local bridge (server.mjs) with
// ChatGPT desktop's local MCP servers in %APPDATA%\ChatGPT\mcp.json.
import { existsSync, mkdirSync, readFileSync, writeFileSync } from "node:fs";
import { dirname, join, resolve } from "node:path";
import { fileURLToPath } from "node:url";
import { parseArgs } from "node:util";
import { runPython } from "./blender.mjs";

const blender = resolve(parseArgs({ options: { blender: { type: "string" } } }).values.blender ?? "");
const check = await runPython(blender, "import bpy; print('version:', bpy.app.version_string)");
const version = check.ok && /^version: (.+)$/m.exec(check.output)?.[1];
if (!version) {
  console.error(`${blender} is not a Blender that runs Python:\n${check.output}`);
  process.exit(1);
}
console.log(`Found Blender ${version} at ${blender}`);

const file = join(process.env.APPDATA, "ChatGPT", "mcp.json");
const config = existsSync(file) ? JSON.parse(readFileSync(file, "utf8")) : {};
config.mcpServers = { ...config.mcpServers, blender: { command: process.execPath, args: [fileURLToPath(new URL("server.mjs", import.meta.url)), "--blender", blender] } };
mkdirSync(dirname(file), { recursive: true });
writeFileSync(file, JSON.stringify(config, null, 2) + "\n");
console.log(`Registered the Blender bridge in ${file}`);
console.log(`Connection check: restart ChatGPT desktop and ask it to run print(bpy.app.version_string) in Blender; it should answer ${version}.`);
