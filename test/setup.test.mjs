// The setup job and its error paths, against Debian's real blender, with APPDATA in a temporary folder.
import assert from "node:assert/strict";
import { execSync, spawnSync } from "node:child_process";
import { existsSync, mkdirSync, mkdtempSync, readFileSync, writeFileSync } from "node:fs";
import { tmpdir } from "node:os";
import { join } from "node:path";
import { test } from "node:test";

const blender = execSync("command -v blender", { encoding: "utf8" }).trim();

function run(script, args, appData) {
  return spawnSync(process.execPath, [script, ...args], { encoding: "utf8", env: { ...process.env, APPDATA: appData } });
}

function newAppData() {
  const appData = mkdtempSync(join(tmpdir(), "appdata-"));
  mkdirSync(join(appData, "ChatGPT"));
  return appData;
}

test("setup registers the bridge, and ChatGPT desktop runs Python in Blender through it", () => {
  const appData = newAppData();
  const file = join(appData, "ChatGPT", "mcp.json");
  writeFileSync(file, JSON.stringify({ mcpServers: { other: { command: "other", args: ["x"] } } }));
  const setup = run("dist/installer.mjs", ["--blender", blender], appData);
  assert.equal(setup.status, 0, setup.stderr);
  assert.match(setup.stdout, /Found Blender \d+\.\d+/);
  assert.deepEqual(JSON.parse(readFileSync(file, "utf8")).mcpServers.other, { command: "other", args: ["x"] });
  const chat = run("stubs/chatgpt.mjs", ["import bpy; print(sorted(o.name for o in bpy.data.objects))"], appData);
  assert.equal(chat.status, 0, chat.stderr);
  assert.match(chat.stdout, /\['Camera', 'Cube', 'Light'\]/);
});

test("failures are reported", async (t) => {
  await t.test("a path that is not Blender exits 1 and writes no mcp.json", () => {
    const appData = newAppData();
    const setup = run("dist/installer.mjs", ["--blender", "/bin/echo"], appData);
    assert.equal(setup.status, 1);
    assert.match(setup.stderr, /is not a Blender/);
    assert.equal(existsSync(join(appData, "ChatGPT", "mcp.json")), false);
  });
  await t.test("Python that raises comes back as the error text", () => {
    const appData = newAppData();
    const server = { command: process.execPath, args: ["dist/server.mjs", "--blender", blender] };
    writeFileSync(join(appData, "ChatGPT", "mcp.json"), JSON.stringify({ mcpServers: { blender: server } }));
    const chat = run("stubs/chatgpt.mjs", ["raise ValueError('no such object')"], appData);
    assert.equal(chat.status, 1);
    assert.match(chat.stdout, /ValueError: no such object/);
  });
});
