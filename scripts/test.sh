#!/usr/bin/env bash
# Starts the database (scripts/start-db.sh), then builds and runs the tests.
set -e
cd "$(dirname "$0")/.."
. scripts/start-db.sh
dotnet test telmeRex.PostgreSQL.Restaurant.slnx
